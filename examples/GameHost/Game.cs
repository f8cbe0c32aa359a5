/*
 * The host's part, shared by the example and the tests: the game's MercBody with its model, and
 * the mod loader that loads the plug-in.
 */
using System.Linq;
using System.Reflection;
using RoR2;
using Plugin = TamamoCrossMerc.TamamoCrossMercPlugin;
using UnityEngine;

namespace GameHost
{
	public static class Game
	{
		public const string Chest = "MercArmature/ROOT/base/stomach/chest";
		public static GameObject bodyPrefab;
		public static Plugin plugin;
		public static Language language;

		/// <summary>
		/// Loads the plug-in once, as BepInEx and the game do: the plug-in component is added (which
		/// runs its Awake) and started, the body catalog becomes available, a language loads and
		/// the game finishes loading.
		/// </summary>
		public static void Load()
		{
			if (plugin != null)
			{
				return;
			}
			bodyPrefab = MakeBody(MakeModel(null, true));
			BodyCatalog.SetBodyPrefabs(new[] { bodyPrefab });
			plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
			typeof(Plugin).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
			BodyCatalog.availability.MakeAvailable();
			language = new Language("en");
			language.LoadStrings();
			RoR2Application.onLoadFinished?.Invoke();
		}

		public static ModelSkinController SkinController(GameObject bodyOrModel) => bodyOrModel.GetComponentsInChildren<ModelSkinController>(true)[0];

		/// <summary>
		/// A model wearing MercBody's skins from the catalog, as the lobby display shows it.
		/// </summary>
		public static GameObject SpawnModel() => MakeModel(SkinController(bodyPrefab).skins, true);

		/// <summary>
		/// A MercBody in a run.
		/// </summary>
		public static GameObject SpawnBody() => MakeBody(SpawnModel());

		/// <summary>
		/// The MercBody model: renderers MercMesh and MercSwordMesh (the latter only with
		/// withSwordMesh), the armature with the bones and lights the plug-in names, and a skin
		/// controller holding the skins given, or a new default skin.
		/// </summary>
		public static GameObject MakeModel(SkinDef[] skins, bool withSwordMesh)
		{
			var model = new GameObject("mdlMerc");
			foreach (var path in new[] { "/clavicle.l/upper_arm.l/lower_arm.l/hand.l", "/clavicle.r/upper_arm.r", "/SwingCenter/SwordBase", "/neck/head", "/Point Light", "/Point Light (1)" })
			{
				var bone = model.transform;
				foreach (var part in (Chest + path).Split('/'))
				{
					bone = bone.Find(part) ?? Child(bone, part);
				}
				if (path.Contains("Light"))
				{
					bone.gameObject.AddComponent<Light>();
				}
			}
			var root = model.transform.Find("MercArmature/ROOT");
			Child(root.Find("base"), "pelvis");
			var bones = root.gameObject.GetComponentsInChildren<Transform>(true).ToList();
			while (bones.Count < 120)
			{
				bones.Add(Child(root, "bone" + bones.Count));
			}
			var body = Child(model.transform, "MercMesh").gameObject.AddComponent<SkinnedMeshRenderer>();
			body.bones = bones.ToArray();
			var renderers = new[] { body }.ToList();
			if (withSwordMesh)
			{
				renderers.Add(Child(model.transform, "MercSwordMesh").gameObject.AddComponent<SkinnedMeshRenderer>());
			}
			model.AddComponent<ModelSkinController>().skins = skins ?? new[] { DefaultSkin(model, renderers.ToArray()) };
			SkinController(model).ApplySkin(0);
			return model;
		}

		private static Transform Child(Transform parent, string name)
		{
			var child = new GameObject(name).transform;
			child.SetParent(parent);
			return child;
		}

		private static SkinDef DefaultSkin(GameObject model, SkinnedMeshRenderer[] renderers)
		{
			var skin = ScriptableObject.CreateInstance<SkinDef>();
			skin.name = "skinMercDefault";
			skin.nameToken = "MERC_SKIN_DEFAULT_NAME";
			skin.rootObject = model;
			skin.skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
			skin.skinDefParams.rendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderers[0], defaultMaterial = new Material { name = "matMerc" } } };
			skin.skinDefParams.meshReplacements = renderers.Select(renderer => new SkinDefParams.MeshReplacement { renderer = renderer, mesh = new Mesh { name = "mdl" + renderer.name } }).ToArray();
			return skin;
		}

		/// <summary>
		/// The body around a model: CharacterBody, HealthComponent and ModelLocator.
		/// </summary>
		public static GameObject MakeBody(GameObject model)
		{
			var body = new GameObject("MercBody");
			var characterBody = body.AddComponent<CharacterBody>();
			characterBody.healthComponent = body.AddComponent<HealthComponent>();
			characterBody.healthComponent.body = characterBody;
			body.AddComponent<ModelLocator>().modelTransform = model.transform;
			model.transform.SetParent(body.transform);
			return body;
		}
	}
}
