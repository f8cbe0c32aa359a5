/*
 * Stand-in for the game Risk of Rain 2 (namespace RoR2): plain types with only the members that
 * the plug-in, the other stand-ins and the example host use. The host plays the game's part: it
 * fills the body catalog, loads languages and raises the game's events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace RoR2
{
	public class Language
	{
		private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
		public readonly string name;

		public Language(string name) => this.name = name;

		/// <summary>
		/// Reloads the language's table; the stand-in has no language files, so the table is emptied.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadStrings() => strings.Clear();

		public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

		/// <summary>
		/// The token itself when the table has no string for it, as in the game.
		/// </summary>
		public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out var value) ? value : token;
	}

	public class ResourceAvailability
	{
		private Action onAvailable;
		private bool available;

		public void CallWhenAvailable(Action callback)
		{
			if (available)
			{
				callback();
				return;
			}
			onAvailable += callback;
		}

		public void MakeAvailable()
		{
			available = true;
			onAvailable?.Invoke();
			onAvailable = null;
		}
	}

	public static class BodyCatalog
	{
		private static GameObject[] bodyPrefabs = new GameObject[0];
		public static ResourceAvailability availability = new ResourceAvailability();

		public static void SetBodyPrefabs(GameObject[] newBodyPrefabs) => bodyPrefabs = newBodyPrefabs;

		public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);
	}

	public static class RoR2Application
	{
		public static Action onLoadFinished;
	}

	public class UnlockableDef : ScriptableObject { }

	public class ItemDef : ScriptableObject { }

	public enum ItemIndex { None = -1 }

	public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

	[Flags]
	public enum LimbFlags { None = 0, Head = 1, RightArm = 2, LeftArm = 4, RightCalf = 8, LeftCalf = 16 }

	public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }

	public struct ItemDisplayRule
	{
		public ItemDisplayRuleType ruleType;
		public GameObject followerPrefab;
		public string childName;
		public Vector3 localPos, localAngles, localScale;
		public LimbFlags limbMask;
	}

	public struct DisplayRuleGroup
	{
		public ItemDisplayRule[] rules;
	}

	public class SkinDefParams : ScriptableObject
	{
		public struct GameObjectActivation { }

		public struct MeshReplacement
		{
			public Mesh mesh;
			public Renderer renderer;
		}

		public struct MinionSkinReplacement { }

		public struct ProjectileGhostReplacement { }

		public GameObjectActivation[] gameObjectActivations;
		public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
		public MeshReplacement[] meshReplacements = new MeshReplacement[0];
		public CharacterModel.LightInfo[] lightReplacements;
		public MinionSkinReplacement[] minionSkinReplacements;
		public ProjectileGhostReplacement[] projectileGhostReplacements;
	}

	public class SkinDef : ScriptableObject
	{
		public Sprite icon;
		public string nameToken;
		public GameObject rootObject;
		public SkinDef[] baseSkins = new SkinDef[0];
		public UnlockableDef unlockableDef;
		public SkinDefParams skinDefParams;

		/// <summary>
		/// Applies the base skins first, then puts each renderer info's material and each mesh
		/// replacement's mesh on the renderer of the same name under the model.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerator ApplyAsync(GameObject modelObject, List<AssetReferenceT<Material>> loadedMaterials, List<AssetReferenceT<Mesh>> loadedMeshes, int asyncLoadPriority)
		{
			foreach (var baseSkin in baseSkins)
			{
				var applying = baseSkin.ApplyAsync(modelObject, loadedMaterials, loadedMeshes, asyncLoadPriority);
				while (applying.MoveNext())
				{
					yield return applying.Current;
				}
			}
			var renderers = modelObject.GetComponentsInChildren<Renderer>(true);
			foreach (var rendererInfo in skinDefParams.rendererInfos)
			{
				renderers.First(r => r.name == rendererInfo.renderer.name).sharedMaterial = rendererInfo.defaultMaterial;
			}
			foreach (var meshReplacement in skinDefParams.meshReplacements)
			{
				((SkinnedMeshRenderer)renderers.First(r => r.name == meshReplacement.renderer.name)).sharedMesh = meshReplacement.mesh;
			}
		}
	}

	public class ModelSkinController : MonoBehaviour
	{
		public SkinDef[] skins = new SkinDef[0];
		public int currentSkinIndex;

		/// <summary>
		/// Runs the skin's ApplyAsync to its end, then tells the game's listeners.
		/// </summary>
		public void ApplySkin(int skinIndex)
		{
			currentSkinIndex = skinIndex;
			var applying = skins[skinIndex].ApplyAsync(gameObject, new List<AssetReferenceT<Material>>(), new List<AssetReferenceT<Mesh>>(), 0);
			while (applying.MoveNext()) { }
			GlobalEventManager.onSkinApplied?.Invoke(gameObject, skins[skinIndex]);
		}
	}

	public class ModelLocator : MonoBehaviour
	{
		public Transform modelTransform;
	}

	public class CharacterModel : MonoBehaviour
	{
		public struct RendererInfo
		{
			public Material defaultMaterial;
			public ShadowCastingMode defaultShadowCastingMode;
			public bool ignoreOverlays;
			public Renderer renderer;
		}

		public struct LightInfo { }
	}

	public class CharacterBody : MonoBehaviour
	{
		public bool outOfCombat = true;
		public HealthComponent healthComponent;
	}

	public class HealthComponent : MonoBehaviour
	{
		public float combinedHealthFraction = 1f;
		public CharacterBody body;
	}

	public class DamageReport
	{
		public HealthComponent victim;
		public CharacterBody victimBody;
	}

	/// <summary>
	/// The game's events, raised by the host.
	/// </summary>
	public static class GlobalEventManager
	{
		public static Action<GameObject, SkinDef> onSkinApplied;
		public static Action<DamageReport> onServerDamageDealt, onCharacterDeathGlobal;
		public static Action<CharacterBody> onCharacterLevelUp, onShrineFailure, onMithrixDefeated, onHoldoutZoneCharged;
		public static Action<CharacterBody, ItemIndex> onItemGiven;
		public static Action<CharacterBody, SkillSlot> onSkillUsed;
	}
}
