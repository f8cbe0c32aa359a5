/*
 * Adds an extra skin to the game's MercBody character and attaches physics-driven bone chains to
 * it. Start loads an asset bundle embedded in the assembly, swaps a bundle material's shader for
 * the game's standard shader, and hooks language loading to supply the skin's display name. It
 * also defers skin creation until the body catalog is available. Four delegate stages
 * (before/after Start and before/after the catalog) let DynamicSkinExtension hook
 * SkinDef.ApplyAsync, build its Modification and DynamicBoneData entries and register them with a
 * shared DynamicSkinManager. Once the SkinDef is appended to the model's ModelSkinController, an
 * event hands it to that manager, so the skin's name token has to match across the language hook,
 * the SkinDef and every Modification.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using RoR2;
using UnityEngine;
using System.Linq;
using RiskOfOptions;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using System.Collections;
using UnityEngine.AddressableAssets;
using RuneFoxMods.DynamicSkins;
using BepInEx.Logging;

namespace TamamoCrossMerc
{
	/// <summary>
	/// BepInEx identifies the plugin by this first argument; changing it makes the loader treat
	/// this as a different plugin.
	/// </summary>
	[BepInPlugin("com.Jallanor.TamamoCrossMerc", "TamamoCrossMerc", "1.0.0")]
	public class TamamoCrossMercPlugin : BaseUnityPlugin
	{
		public delegate void VoidDelegate();
		/// <summary>
		/// Each stage delegate is invoked once, in its matching Before/After method, right after
		/// that method adds the extension's handler; multicast order follows subscription order, so
		/// anything subscribed earlier runs first.
		/// </summary>
		private static VoidDelegate BeforeStartDelegate;
		private static VoidDelegate AfterStartDelegate;
		private static VoidDelegate BeforeBodyCatalogDelegate;
		private static VoidDelegate AfterBodyCatalogDelegate;
		
		/// <summary>
		/// Set once in Start from the embedded resource. Every asset lookup in this file (shader
		/// target material, icon, meshes, Modification prefabs) reads from it, so it must be loaded
		/// before ReplaceShaders and AfterStart run.
		/// </summary>
		public static AssetBundle assetBundle;

		/// <summary>
		/// Both instances are created at type initialisation and shared: the plugin calls the
		/// extension at each stage, and the extension feeds the manager with its hook, its
		/// modifications and the finished SkinDef.
		/// </summary>
		private static DynamicSkinExtension _DynamicSkinExtension = new DynamicSkinExtension();
		private static DynamicSkinManager _DynamicSkinManager = new DynamicSkinManager();

		/// <summary>
		/// Assigned as the first step of Start and null before that.
		/// </summary>
		internal static TamamoCrossMercPlugin Instance { get; private set; }

		/// <summary>
		/// Null-conditional, so this yields null until Start has assigned Instance.
		/// </summary>
		internal static ManualLogSource InstanceLogger => Instance?.Logger;

		/// <summary>
		/// Holds each bundle material whose shader ReplaceShaders swapped; being static, the
		/// references live as long as the plugin type.
		/// </summary>
		private static readonly List<Material> materialsWithRoRShader = new List<Material>();

		/// <summary>
		/// Unity calls Awake before Start, so CreateVoiceGroups runs before any stage delegate
		/// fires or any event handler is subscribed.
		/// </summary>
		private void Awake()
		{
			global::TamamoCrossMercPlugin.MwSkinEvents.CreateVoiceGroups();
		}
		/// <summary>
		/// The order is load-bearing. Instance comes first because the extension's BeforeStart
		/// reads Instance.Logger. The bundle is loaded next because ReplaceShaders and AfterStart
		/// both read assetBundle. AfterStart runs last so the modifications are built from a loaded
		/// bundle.
		/// </summary>
		private void Start()
		{
			Instance = this;

			// Subscribes MwSkinEvents.Init to the skin-added event and installs the
			// SkinDef.ApplyAsync hook before any skin exists.
			BeforeStart();

			// GetManifestResourceStream returns null when no resource has this exact name, which
			// leaves no stream to build the bundle from.
			using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TamamoCrossMerc.miyowitamamocrossmerc"))
			{
				assetBundle = AssetBundle.LoadFromStream(assetStream);
			}

			// Skin creation needs MercBody's prefab, so BodyCatalogInit waits until the catalog
			// reports it is available.
			BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
			
			// Wraps Language.LoadStrings through MonoMod, so LanguageLoadStrings runs every time a
			// language's strings are loaded, not only once.
			HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));

			// Runs after the bundle is loaded; the material path used here is the same one the
			// renderer infos load later.
			ReplaceShaders();

			Options.Init();

			AfterStart();
		}

		#region Before/After Start
		/// <summary>
		/// Adds two handlers in order: MwSkinEvents.Init on the skin-added event, and the
		/// extension's BeforeStart on the stage delegate, which is then invoked.
		/// </summary>
		private void BeforeStart()
		{
			MercBodyDefTamamoCrossMercSkinAddedEvent += global::TamamoCrossMercPlugin.MwSkinEvents.Init;
			BeforeStartDelegate += _DynamicSkinExtension.BeforeStart;

			BeforeStartDelegate?.Invoke();
		}

		private void AfterStart()
		{
			AfterStartDelegate += _DynamicSkinExtension.AfterStart;

			AfterStartDelegate?.Invoke();
		}

		/// <summary>
		/// Runs from BodyCatalogInit before the skin is built, so the extension's subscription to
		/// the skin-added event is already in place when that event fires.
		/// </summary>
		private static void BeforeBodyCatalogInit()
		{
			BeforeBodyCatalogDelegate += _DynamicSkinExtension.BeforeBodyCatalogInit;
			BeforeBodyCatalogDelegate?.Invoke();
		}

		private static void AfterBodyCatalogInit()
		{
			AfterBodyCatalogDelegate += _DynamicSkinExtension.AfterBodyCatalogInit;
			AfterBodyCatalogDelegate?.Invoke();
		}
		#endregion

		/// <summary>
		/// Only one material is swapped here; more material paths can be passed to
		/// LoadMaterialsWithReplacedShader as extra arguments.
		/// </summary>
		private static void ReplaceShaders()
        {
			LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Skins/TamamoCrossMerc/Skin/matTamamoCrossMerc.mat");
		}

		/// <summary>
		/// WaitForCompletion blocks until the Addressables load finishes, so the shader is ready
		/// before any material is touched. The same shader object is put on every listed material.
		/// A path missing from the bundle yields a null material, and the shader assignment then
		/// throws, ending Start early.
		/// </summary>
		private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
			var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (var path in materialPaths)
            {
				var material = assetBundle.LoadAsset<Material>(path);
				material.shader = shader;
				materialsWithRoRShader.Add(material);
            }
		}
		

		/// <summary>
		/// Calls the original first so the game's own strings load normally, then sets this token,
		/// so the value is present for whichever language was just loaded.
		/// </summary>
		private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
			orig(self);

			// This token must equal skin.nameToken and the token given to every Modification and
			// AddModification call.
			self.SetStringByToken("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", "Tamamo Cross");
		}

		#region Body Catalog

		/// <summary>
		/// Fixed order: the extension subscribes to the skin-added event, then the skin is built
		/// and the event raised, then the after stage runs.
		/// </summary>
		private static void BodyCatalogInit()
		{
			BeforeBodyCatalogInit();
			AddMercBodyDefTamamoCrossMercSkin();
			AfterBodyCatalogInit();
		}


		/// <summary>
		/// Carries the new SkinDef and the MercBody prefab to subscribers of the skin-added event.
		/// </summary>
		public class SkinAddedArgs : EventArgs
		{
            public SkinDef skinDef { get; }
            public GameObject bodyPrefab { get; }

            public SkinAddedArgs(SkinDef newSkinDef, GameObject newGameObject)
            {
				skinDef = newSkinDef;
				bodyPrefab = newGameObject;
            }
        }

		/// <summary>
		/// Its subscribers are MwSkinEvents.Init, added in BeforeStart, and the extension's
		/// onSkinAdded, added in BeforeBodyCatalogInit.
		/// </summary>
		private static event EventHandler<SkinAddedArgs> MercBodyDefTamamoCrossMercSkinAddedEvent;
		/// <summary>
		/// Raises the event with the plugin instance as sender; it is called only after the skin
		/// has been written into the controller's array.
		/// </summary>
		private static void MercBodyDefTamamoCrossMercSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
			MercBodyDefTamamoCrossMercSkinAddedEvent(Instance, new SkinAddedArgs(skinDef, bodyPrefab));
        }


		/// <summary>
		/// Builds a SkinDef for MercBody and appends it to the model's ModelSkinController. A
		/// missing prefab, ModelLocator or ModelSkinController logs a warning and returns without
		/// adding anything. Each field is set inside TryCatchThrow so a failure is reported with
		/// that field's label. All exceptions are caught and logged here, so a failed skin does not
		/// propagate out of the catalog callback.
		/// </summary>
		private static void AddMercBodyDefTamamoCrossMercSkin()
		{
			var bodyName = "MercBody";
			var skinName = "DefTamamoCrossMerc";
			try
			{
				var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
				// Unity objects test false when null or destroyed, so this one check covers both
				// cases; the later checks work the same way.
				if (!bodyPrefab)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
					return;
				}

				var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
				if (!modelLocator)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
					return;
				}

				var model = modelLocator.modelTransform.gameObject;
				var skinController = model ? model.GetComponent<ModelSkinController>() : null;
				if (!skinController)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				// Passing true includes inactive children, so renderers on disabled parts can
				// still be matched by name below.
				var renderers = model.GetComponentsInChildren<Renderer>(true);
				var lights = model.GetComponentsInChildren<Light>(true);

				var skin = ScriptableObject.CreateInstance<SkinDef>();
				var skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
				// Apart from the icon, names, root object, base skins and unlockable, everything
				// below is written to this params object linked to the skin.
				skin.skinDefParams = skinParams;

				// LoadAsset returns null for a name it cannot find, and a null icon is assigned
				// without raising an error, so this step does not fail on a missing icon.
				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\TamamoCrossMerc\\Icons\\DefTamamoCrossMercIcon.png"));
				skin.name = skinName;
				skin.nameToken = "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME";
				skin.rootObject = model;
				// Uses the controller's first skin as the base; an empty skins array throws here
				// and is reported under "Base Skins".
				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
				{
					skinController.skins[0]
				});
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
				TryCatchThrow("Game Object Activations", () => skinParams.gameObjectActivations = Array.Empty<SkinDefParams.GameObjectActivation>());
				// A single renderer entry: the bundle material on the renderer named MercMesh.
				// First throws when no renderer has that name, which surfaces as a "Renderer
				// Infos" failure.
				TryCatchThrow("Renderer Infos", () => skinParams.rendererInfos = new CharacterModel.RendererInfo[]
				{
					new CharacterModel.RendererInfo
					{
						// Same path as in ReplaceShaders, so this is the material whose shader was
						// swapped during Start.
						defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Skins/TamamoCrossMerc/Skin/matTamamoCrossMerc.mat"),
						defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
						ignoreOverlays = false,
						renderer = renderers.First(r => r.name == "MercMesh")
					}
				});
				// Swaps the meshes of the MercMesh and MercSwordMesh renderers for two meshes from
				// the bundle; both renderers must exist under those names, or the step fails under
				// "Mesh Replacements".
				TryCatchThrow("Mesh Replacements", () => skinParams.meshReplacements = new SkinDefParams.MeshReplacement[]
				{
					new SkinDefParams.MeshReplacement
                    {
						mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\TamamoCrossMerc\\Meshes\\TamamoCrossMesh.mesh"),
						renderer = renderers.First(r => r.name == "MercMesh")
					},
					new SkinDefParams.MeshReplacement
					{
						mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\TamamoCrossMerc\\Meshes\\MercSwordMesh.mesh"),
						renderer = renderers.First(r => r.name == "MercSwordMesh")
					}
				});
				// Empty arrays here and in the next two steps give the skin no light, minion or
				// projectile ghost replacements.
				TryCatchThrow("Light Infos", () => skinParams.lightReplacements = new CharacterModel.LightInfo[0]);
				TryCatchThrow("Minion Skin Replacements", () => skinParams.minionSkinReplacements = Array.Empty<SkinDefParams.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skinParams.projectileGhostReplacements = Array.Empty<SkinDefParams.ProjectileGhostReplacement>());

				// Array.Resize allocates a new array one slot longer and copies the old entries,
				// then the skin goes into the last slot. With 4 existing skins, the new length is
				// 5 and the skin lands at index 4. Code holding the old array does not see the new
				// skin.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;

				// Fires only after the skin is in the array, so subscribers receive a SkinDef that
				// is already registered on the model.
				MercBodyDefTamamoCrossMercSkinAdded(skin, bodyPrefab);
			}
			catch(FieldException fieldException)
            {
				// The message holds the label passed to TryCatchThrow, and InnerException holds
				// the real error; this catch must stay ahead of the general one.
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogWarning($"Field causing issue: {fieldException.Message}");
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch (Exception e)
			{
				// Errors thrown outside any labelled step, such as those from the prefab and
				// component lookups above, land here.
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogError(e);
			}
		}

		/// <summary>
		/// Tags an exception as coming from one labelled field step, so the caller can log which
		/// field failed.
		/// </summary>
		private class FieldException : Exception
        {
			public FieldException(string message, Exception innerException) : base(message, innerException) { }
        }

		/// <summary>
		/// Runs the action and rethrows any exception wrapped in a FieldException labelled with
		/// message, keeping the original as InnerException. A null action does nothing.
		/// </summary>
		private static void TryCatchThrow(string message, Action action)
        {
			try
			{
				action?.Invoke();
			}
			catch(Exception exception)
            {
				throw new FieldException(message, exception);
            }
        }
		/// <summary>
		/// Adds a T component only when the object has none, so repeated calls never stack
		/// duplicates.
		/// </summary>
		private static void TryAddComponent<T>(GameObject obj) where T : Component
		{
			if (!obj.GetComponent<T>())
			{
				obj.AddComponent<T>();
			}
		}
		#endregion

		/// <summary>
		/// Driven by the plugin's stage delegates: BeforeStart hooks SkinDef.ApplyAsync, AfterStart
		/// builds and registers the Modification objects, and BeforeBodyCatalogInit subscribes to
		/// the skin-added event.
		/// </summary>
		public class DynamicSkinExtension
        {
			/// <summary>
			/// One field per bundle prefab, named after that prefab. The same fields are created in
			/// InitializeModifications, given physics data in InitializeDynamicBones and registered
			/// in AddModificationsToList, so all three must be kept in step.
			/// </summary>
			Modification DefTamamoCrossMercSp_Hi_Belt0_L_00Modification;
			Modification DefTamamoCrossMercSp_Hi_Tail0_B_00Modification;
			Modification DefTamamoCrossMercEar_01_LModification;
			Modification DefTamamoCrossMercEar_01_RModification;
			Modification DefTamamoCrossMercSp_He_Hair0_C_00Modification;
			Modification DefTamamoCrossMercSp_He_Hair2_L_00Modification;
			Modification DefTamamoCrossMercSp_He_Hair2_R_00Modification;
			Modification DefTamamoCrossMercSp_He_Hair4_C_00Modification;
			Modification DefTamamoCrossMercSp_He_Hair4_L_00Modification;
			Modification DefTamamoCrossMercSp_He_Hair4_R_00Modification;
			Modification DefTamamoCrossMercSp_He_Ribbon0_L_00Modification;
			Modification DefTamamoCrossMercSp_He_Ribbon0_R_00Modification;
			Modification DefTamamoCrossMercSp_Si_Jacket0_B_00Modification;
			Modification DefTamamoCrossMercSp_Si_Jacket0_BL_00Modification;
			Modification DefTamamoCrossMercSp_Si_Jacket0_BR_00Modification;
			Modification DefTamamoCrossMercSp_Si_Jacket0_FL_00Modification;
			Modification DefTamamoCrossMercSp_Si_Jacket0_FLL_00Modification;
			Modification DefTamamoCrossMercSp_Si_Jacket0_FR_00Modification;
			Modification DefTamamoCrossMercSp_Si_Jacket0_FRR_00Modification;
			Modification DefTamamoCrossMercSp_Si_Jacket0_L_00Modification;
			Modification DefTamamoCrossMercSp_Si_Jacket0_R_00Modification;

			/// <summary>
			/// The logger is handed over first so the manager can log from inside the hook. The
			/// Hook routes every SkinDef.ApplyAsync call to SkinDefApply, which receives the
			/// original method as its first argument, along with the skin, model, two
			/// asset-reference lists and an int. Apply installs it immediately.
			/// </summary>
			internal void BeforeStart()
			{
				
				_DynamicSkinManager.InstanceLogger = Instance.Logger;
				new Hook(typeof(SkinDef).GetMethod(nameof(SkinDef.ApplyAsync)), new Func<Func<SkinDef, GameObject, List<AssetReferenceT<Material>>, List<AssetReferenceT<Mesh>>, int, IEnumerator>, SkinDef, GameObject, List<AssetReferenceT<Material>>, List<AssetReferenceT<Mesh>>, int, IEnumerator>(_DynamicSkinManager.SkinDefApply)).Apply();
			}

			/// <summary>
			/// Order matters: the Modification objects must exist before InitializeDynamicBones
			/// writes their dynamicBoneData, and both steps must finish before
			/// AddModificationsToList registers them with the manager.
			/// </summary>
			internal void AfterStart()
			{
				InitializeModifications();
				InitializeDynamicBones();
				AddModificationsToList();
			}

			/// <summary>
			/// Runs before AddMercBodyDefTamamoCrossMercSkin, so onSkinAdded is subscribed by the
			/// time the skin-added event fires.
			/// </summary>
			internal void BeforeBodyCatalogInit()
			{
				MercBodyDefTamamoCrossMercSkinAddedEvent += onSkinAdded;
			}

			internal void AfterBodyCatalogInit()
			{
				
			}

			/// <summary>
			/// Each Modification pairs a bundle prefab with one of three model part names (pelvis,
			/// head or chest), the MercBody body, the skin's name token, a number, true and the
			/// bundle. The number must match the one given with the same Modification in
			/// AddModificationsToList, for example 129 for the belt prefab in both places.
			/// </summary>
			private void InitializeModifications()
			{
				DefTamamoCrossMercSp_Hi_Belt0_L_00Modification = new Modification("Sp_Hi_Belt0_L_00.prefab", "pelvis", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 129, true, assetBundle);
				DefTamamoCrossMercSp_Hi_Tail0_B_00Modification = new Modification("Sp_Hi_Tail0_B_00.prefab", "pelvis", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 132, true, assetBundle);
				DefTamamoCrossMercEar_01_LModification = new Modification("Ear_01_L.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 31, true, assetBundle);
				DefTamamoCrossMercEar_01_RModification = new Modification("Ear_01_R.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 34, true, assetBundle);
				DefTamamoCrossMercSp_He_Hair0_C_00Modification = new Modification("Sp_He_Hair0_C_00.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 37, true, assetBundle);
				DefTamamoCrossMercSp_He_Hair2_L_00Modification = new Modification("Sp_He_Hair2_L_00.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 39, true, assetBundle);
				DefTamamoCrossMercSp_He_Hair2_R_00Modification = new Modification("Sp_He_Hair2_R_00.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 41, true, assetBundle);
				DefTamamoCrossMercSp_He_Hair4_C_00Modification = new Modification("Sp_He_Hair4_C_00.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 43, true, assetBundle);
				DefTamamoCrossMercSp_He_Hair4_L_00Modification = new Modification("Sp_He_Hair4_L_00.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 46, true, assetBundle);
				DefTamamoCrossMercSp_He_Hair4_R_00Modification = new Modification("Sp_He_Hair4_R_00.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 49, true, assetBundle);
				DefTamamoCrossMercSp_He_Ribbon0_L_00Modification = new Modification("Sp_He_Ribbon0_L_00.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 52, true, assetBundle);
				DefTamamoCrossMercSp_He_Ribbon0_R_00Modification = new Modification("Sp_He_Ribbon0_R_00.prefab", "head", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 56, true, assetBundle);
				DefTamamoCrossMercSp_Si_Jacket0_B_00Modification = new Modification("Sp_Si_Jacket0_B_00.prefab", "chest", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 93, true, assetBundle);
				DefTamamoCrossMercSp_Si_Jacket0_BL_00Modification = new Modification("Sp_Si_Jacket0_BL_00.prefab", "chest", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 96, true, assetBundle);
				DefTamamoCrossMercSp_Si_Jacket0_BR_00Modification = new Modification("Sp_Si_Jacket0_BR_00.prefab", "chest", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 99, true, assetBundle);
				DefTamamoCrossMercSp_Si_Jacket0_FL_00Modification = new Modification("Sp_Si_Jacket0_FL_00.prefab", "chest", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 102, true, assetBundle);
				DefTamamoCrossMercSp_Si_Jacket0_FLL_00Modification = new Modification("Sp_Si_Jacket0_FLL_00.prefab", "chest", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 105, true, assetBundle);
				DefTamamoCrossMercSp_Si_Jacket0_FR_00Modification = new Modification("Sp_Si_Jacket0_FR_00.prefab", "chest", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 108, true, assetBundle);
				DefTamamoCrossMercSp_Si_Jacket0_FRR_00Modification = new Modification("Sp_Si_Jacket0_FRR_00.prefab", "chest", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 111, true, assetBundle);
				DefTamamoCrossMercSp_Si_Jacket0_L_00Modification = new Modification("Sp_Si_Jacket0_L_00.prefab", "chest", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 114, true, assetBundle);
				DefTamamoCrossMercSp_Si_Jacket0_R_00Modification = new Modification("Sp_Si_Jacket0_R_00.prefab", "chest", "MercBody", "JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 117, true, assetBundle);
			}

			/// <summary>
			/// Builds one DynamicBoneData per Modification, whose first string is the prefab name
			/// without ".prefab". Values repeat in groups: the two ears share one set, Hair2 left
			/// and right another, and the three Hair4 pieces another. Every entry passes an empty
			/// string list, three zero vectors and FreezeAxis.None.
			/// </summary>
			private void InitializeDynamicBones()
            {
				// The belt is the only entry that passes an AnimationCurve in the slot the others
				// leave null. Its keys fall from about 0.997 at 0.05 to about 0.006 at 1.
				// ClampForever on both ends holds the end values outside that range, so evaluating
				// at 0 gives about 0.997 and at 1.5 about 0.006. The belt field must already have been
				// created by InitializeModifications, or this assignment throws.
				DefTamamoCrossMercSp_Hi_Belt0_L_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Hi_Belt0_L_00",
				0.25f,
				null,
				0.04f,
				null,
				0.04f,
				new AnimationCurve(new Keyframe(0.05015182f, 0.9969406f), new Keyframe(0.2272808f, 0.1870819f), new Keyframe(1f, 0.006154645f)) { 
					postWrapMode = WrapMode.ClampForever,
					preWrapMode = WrapMode.ClampForever
				},
				0.3f,
				null,
				0.03f,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>()
				{
					new DynamicBoneColliderData(
						"pelvis",
						DynamicBoneCollider.Direction.Y,
						new Vector3(0.0f, 0.4f, -0.1f),
						DynamicBoneCollider.Bound.Outside,
						0.3f,
						1f
						)
				},
				new List<string>(), DynamicBone.FreezeAxis.None);

				// Repeats the belt's pelvis collider values; each entry builds its own collider
				// data, so changing one copy leaves the tail and ribbon copies as they are.
				DefTamamoCrossMercSp_Hi_Tail0_B_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Hi_Tail0_B_00",
				0.344f,
				null,
				0.032f,
				null,
				0.300f,
				null,
				0.15f,
				null,
				0.03f,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>()
				{
					new DynamicBoneColliderData(
						"pelvis",
						DynamicBoneCollider.Direction.Y,
						new Vector3(0.0f, 0.4f, -0.1f),
						DynamicBoneCollider.Bound.Outside,
						0.3f,
						1f
						)
				},
				new List<string>(), DynamicBone.FreezeAxis.None);

				// The ears, Hair0, Hair2 and all jacket pieces pass empty collider lists; only the
				// belt, tail, Hair4 pieces and ribbons carry colliders.
				DefTamamoCrossMercEar_01_LModification.dynamicBoneData = new DynamicBoneData(
				"Ear_01_L",
				0.1f,
				null,
				0.04f,
				null,
				0.42f,
				null,
				0.5f,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercEar_01_RModification.dynamicBoneData = new DynamicBoneData(
				"Ear_01_R",
				0.1f,
				null,
				0.04f,
				null,
				0.42f,
				null,
				0.5f,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero, 
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_He_Hair0_C_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_He_Hair0_C_00",
				0.25f,
				null,
				0.06f,
				null,
				0.8f,
				null,
				0.6f,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_He_Hair2_L_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_He_Hair2_L_00",
				0.25f,
				null,
				0.06f,
				null,
				0.8f,
				null,
				0.3f,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_He_Hair2_R_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_He_Hair2_R_00",
				0.25f,
				null,
				0.06f,
				null,
				0.8f,
				null,
				0.3f,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				// The Hair4 pieces carry a chest collider on the X direction, offset (0, 0.05,
				// 0.1), with 0.25f and 1.2f; the ribbons reuse exactly these values.
				DefTamamoCrossMercSp_He_Hair4_C_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_He_Hair4_C_00",
				0.25f,
				null,
				0.02f,
				null,
				0.256f,
				null,
				0.584f,
				null,
				0.07f,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>()
				{
					new DynamicBoneColliderData(
						"chest",
						DynamicBoneCollider.Direction.X,
						new Vector3(0.0f, 0.05f, 0.1f),
						DynamicBoneCollider.Bound.Outside,
						0.25f,
						1.2f
						)
				},
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_He_Hair4_L_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_He_Hair4_L_00",
				0.25f,
				null,
				0.02f,
				null,
				0.256f,
				null,
				0.584f,
				null,
				0.07f,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>()
				{
					new DynamicBoneColliderData(
						"chest",
						DynamicBoneCollider.Direction.X,
						new Vector3(0.0f, 0.05f, 0.1f),
						DynamicBoneCollider.Bound.Outside,
						0.25f,
						1.2f
						)
				},
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_He_Hair4_R_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_He_Hair4_R_00",
				0.25f,
				null,
				0.02f,
				null,
				0.256f,
				null,
				0.584f,
				null,
				0.07f,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>()
				{
					new DynamicBoneColliderData(
						"chest",
						DynamicBoneCollider.Direction.X,
						new Vector3(0.0f, 0.05f, 0.1f),
						DynamicBoneCollider.Bound.Outside,
						0.25f,
						1.2f
						)
				},
				new List<string>(), DynamicBone.FreezeAxis.None);

				// The ribbons are the only entries with two colliders: the pelvis one used by the
				// belt and tail, and the chest one used by Hair4.
				DefTamamoCrossMercSp_He_Ribbon0_L_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_He_Ribbon0_L_00",
				0.2f,
				null,
				0.02f,
				null,
				0.005f,
				null,
				0,
				null,
				0.02f,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>()
				{
					new DynamicBoneColliderData(
						"pelvis",
						DynamicBoneCollider.Direction.Y,
						new Vector3(0.0f, 0.4f, -0.1f),
						DynamicBoneCollider.Bound.Outside,
						0.3f,
						1f
						),
					new DynamicBoneColliderData(
						"chest",
						DynamicBoneCollider.Direction.X,
						new Vector3(0.0f, 0.05f, 0.1f),
						DynamicBoneCollider.Bound.Outside,
						0.25f,
						1.2f
						)
				},
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_He_Ribbon0_R_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_He_Ribbon0_R_00",
				0.2f,
				null,
				0.02f,
				null,
				0.005f,
				null,
				0,
				null,
				0.02f,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>()
				{
					new DynamicBoneColliderData(
						"pelvis",
						DynamicBoneCollider.Direction.Y,
						new Vector3(0.0f, 0.4f, -0.1f),
						DynamicBoneCollider.Bound.Outside,
						0.3f,
						1f
						),
					new DynamicBoneColliderData(
						"chest",
						DynamicBoneCollider.Direction.X,
						new Vector3(0.0f, 0.05f, 0.1f),
						DynamicBoneCollider.Bound.Outside,
						0.25f,
						1.2f
						)
				},
				new List<string>(), DynamicBone.FreezeAxis.None);

				// The back jacket pieces B, BL and BR pass 0.98f as the sixth argument, while the
				// front and side pieces from FL onward pass 0.96f; all their other values match.
				DefTamamoCrossMercSp_Si_Jacket0_B_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Si_Jacket0_B_00",
				0.261f,
				null,
				0.047f,
				null,
				0.98f,
				null,
				0,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_Si_Jacket0_BL_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Si_Jacket0_BL_00",
				0.261f,
				null,
				0.047f,
				null,
				0.98f,
				null,
				0,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_Si_Jacket0_BR_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Si_Jacket0_BR_00",
				0.261f,
				null,
				0.047f,
				null,
				0.98f,
				null,
				0,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_Si_Jacket0_FL_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Si_Jacket0_FL_00",
				0.261f,
				null,
				0.047f,
				null,
				0.96f,
				null,
				0,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_Si_Jacket0_FLL_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Si_Jacket0_FLL_00",
				0.261f,
				null,
				0.047f,
				null,
				0.96f,
				null,
				0,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_Si_Jacket0_FR_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Si_Jacket0_FR_00",
				0.261f,
				null,
				0.047f,
				null,
				0.96f,
				null,
				0,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_Si_Jacket0_FRR_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Si_Jacket0_FRR_00",
				0.261f,
				null,
				0.047f,
				null,
				0.96f,
				null,
				0,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_Si_Jacket0_L_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Si_Jacket0_L_00",
				0.261f,
				null,
				0.047f,
				null,
				0.96f,
				null,
				0,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);

				DefTamamoCrossMercSp_Si_Jacket0_R_00Modification.dynamicBoneData = new DynamicBoneData(
				"Sp_Si_Jacket0_R_00",
				0.261f,
				null,
				0.047f,
				null,
				0.96f,
				null,
				0,
				null,
				0,
				null,
				0,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				new List<DynamicBoneColliderData>(),
				new List<string>(), DynamicBone.FreezeAxis.None);
			}

			/// <summary>
			/// Registers every Modification with the shared manager under the skin's name token and
			/// the same number used in its constructor. A Modification left out here is still built
			/// but never reaches the manager.
			/// </summary>
			private void AddModificationsToList()
			{
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 129, DefTamamoCrossMercSp_Hi_Belt0_L_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 132, DefTamamoCrossMercSp_Hi_Tail0_B_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 31, DefTamamoCrossMercEar_01_LModification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 34, DefTamamoCrossMercEar_01_RModification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 37, DefTamamoCrossMercSp_He_Hair0_C_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 39, DefTamamoCrossMercSp_He_Hair2_L_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 41, DefTamamoCrossMercSp_He_Hair2_R_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 43, DefTamamoCrossMercSp_He_Hair4_C_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 46, DefTamamoCrossMercSp_He_Hair4_L_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 49, DefTamamoCrossMercSp_He_Hair4_R_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 52, DefTamamoCrossMercSp_He_Ribbon0_L_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 56, DefTamamoCrossMercSp_He_Ribbon0_R_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 93, DefTamamoCrossMercSp_Si_Jacket0_B_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 96, DefTamamoCrossMercSp_Si_Jacket0_BL_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 99, DefTamamoCrossMercSp_Si_Jacket0_BR_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 102, DefTamamoCrossMercSp_Si_Jacket0_FL_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 105, DefTamamoCrossMercSp_Si_Jacket0_FLL_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 108, DefTamamoCrossMercSp_Si_Jacket0_FR_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 111, DefTamamoCrossMercSp_Si_Jacket0_FRR_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 114, DefTamamoCrossMercSp_Si_Jacket0_L_00Modification);
				_DynamicSkinManager.AddModification("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", 117, DefTamamoCrossMercSp_Si_Jacket0_R_00Modification);
			}

			/// <summary>
			/// Static handler for the skin-added event. It passes the newly created SkinDef to the
			/// shared manager, so the manager holds the same SkinDef that sits in the model's skin
			/// array.
			/// </summary>
			private static void onSkinAdded(object sender, SkinAddedArgs e)
			{
				_DynamicSkinManager.AddSkinDef(e.skinDef);
			}
		}
	}
}
