/*
 * Stand-in for RuneFoxMods.DynamicSkins, the library that gives a skin physics bone chains: a
 * small working replacement. When a skin it was given is applied to a model, it puts each of the
 * skin's chain prefabs under its parent bone with a DynamicBone holding the chain's settings and
 * adds the chain's bones to the skin's renderer. Applying any skin first takes off whatever it had
 * attached to that model before.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RuneFoxMods.DynamicSkins
{
	public class DynamicBoneColliderData
	{
		public string bone;
		public DynamicBoneCollider.Direction direction;
		public Vector3 center;
		public DynamicBoneCollider.Bound bound;
		public float radius, height;

		public DynamicBoneColliderData(string bone, DynamicBoneCollider.Direction direction, Vector3 center, DynamicBoneCollider.Bound bound, float radius, float height)
		{
			this.bone = bone;
			this.direction = direction;
			this.center = center;
			this.bound = bound;
			this.radius = radius;
			this.height = height;
		}
	}

	public class DynamicBoneData
	{
		public string rootName;
		public float damping, elasticity, stiffness, inert, radius, endLength;
		public AnimationCurve dampingDistrib, elasticityDistrib, stiffnessDistrib, inertDistrib, radiusDistrib;
		public Vector3 endOffset, gravity, force;
		public List<DynamicBoneColliderData> colliders;
		public List<string> exclusions;
		public DynamicBone.FreezeAxis freezeAxis;

		public DynamicBoneData(string rootName, float damping, AnimationCurve dampingDistrib, float elasticity, AnimationCurve elasticityDistrib,
			float stiffness, AnimationCurve stiffnessDistrib, float inert, AnimationCurve inertDistrib, float radius, AnimationCurve radiusDistrib,
			float endLength, Vector3 endOffset, Vector3 gravity, Vector3 force, List<DynamicBoneColliderData> colliders, List<string> exclusions,
			DynamicBone.FreezeAxis freezeAxis)
		{
			this.rootName = rootName;
			this.damping = damping;
			this.dampingDistrib = dampingDistrib;
			this.elasticity = elasticity;
			this.elasticityDistrib = elasticityDistrib;
			this.stiffness = stiffness;
			this.stiffnessDistrib = stiffnessDistrib;
			this.inert = inert;
			this.inertDistrib = inertDistrib;
			this.radius = radius;
			this.radiusDistrib = radiusDistrib;
			this.endLength = endLength;
			this.endOffset = endOffset;
			this.gravity = gravity;
			this.force = force;
			this.colliders = colliders;
			this.exclusions = exclusions;
			this.freezeAxis = freezeAxis;
		}
	}

	public class Modification
	{
		public string prefabName, parentBoneName, bodyName, skinNameToken;
		public int boneIndex;
		public bool affectsBaseModel;
		public AssetBundle assetBundle;
		public DynamicBoneData dynamicBoneData;

		public Modification(string prefabName, string parentBoneName, string bodyName, string skinNameToken, int boneIndex, bool affectsBaseModel, AssetBundle assetBundle)
		{
			this.prefabName = prefabName;
			this.parentBoneName = parentBoneName;
			this.bodyName = bodyName;
			this.skinNameToken = skinNameToken;
			this.boneIndex = boneIndex;
			this.affectsBaseModel = affectsBaseModel;
			this.assetBundle = assetBundle;
		}
	}

	public class DynamicSkinManager
	{
		/// <summary>
		/// What was attached to one model: the chains and colliders, and the renderer's bones from before.
		/// </summary>
		private class Attachment
		{
			public readonly List<UnityEngine.Object> objects = new List<UnityEngine.Object>();
			public SkinnedMeshRenderer renderer;
			public Transform[] bones;
		}

		public ManualLogSource InstanceLogger;
		private readonly List<(string skinNameToken, int boneIndex, Modification modification)> modifications = new List<(string, int, Modification)>();
		private readonly List<SkinDef> skinDefs = new List<SkinDef>();
		private readonly Dictionary<GameObject, Attachment> attachments = new Dictionary<GameObject, Attachment>();

		public void AddModification(string skinNameToken, int boneIndex, Modification modification) => modifications.Add((skinNameToken, boneIndex, modification));

		public void AddSkinDef(SkinDef skinDef) => skinDefs.Add(skinDef);

		/// <summary>
		/// The hook on SkinDef.ApplyAsync: runs the game's own apply to its end, then takes off what
		/// was attached to the model before and attaches the chains of an added skin.
		/// </summary>
		public IEnumerator SkinDefApply(Func<SkinDef, GameObject, List<AssetReferenceT<Material>>, List<AssetReferenceT<Mesh>>, int, IEnumerator> orig,
			SkinDef self, GameObject model, List<AssetReferenceT<Material>> loadedMaterials, List<AssetReferenceT<Mesh>> loadedMeshes, int asyncLoadPriority)
		{
			var applying = orig(self, model, loadedMaterials, loadedMeshes, asyncLoadPriority);
			while (applying.MoveNext())
			{
				yield return applying.Current;
			}
			if (attachments.Remove(model, out var previous))
			{
				previous.objects.ForEach(UnityEngine.Object.Destroy);
				previous.renderer.bones = previous.bones;
			}
			if (skinDefs.Contains(self))
			{
				Attach(self, model);
			}
		}

		/// <summary>
		/// Attaches the skin's chains in ascending bone index, inserting each chain's transforms into
		/// the bones of the renderer of the skin's first mesh replacement at that index.
		/// </summary>
		private void Attach(SkinDef skinDef, GameObject model)
		{
			var rendererName = skinDef.skinDefParams.meshReplacements[0].renderer.name;
			var attachment = new Attachment { renderer = model.GetComponentsInChildren<SkinnedMeshRenderer>(true).First(r => r.name == rendererName) };
			attachment.bones = attachment.renderer.bones;
			var bones = attachment.bones.ToList();
			var modelTransforms = model.GetComponentsInChildren<Transform>(true);
			Transform FindBone(string boneName) => modelTransforms.FirstOrDefault(t => t.name == boneName);
			foreach (var (_, boneIndex, modification) in modifications.Where(m => m.skinNameToken == skinDef.nameToken).OrderBy(m => m.boneIndex))
			{
				var data = modification.dynamicBoneData;
				var prefab = modification.assetBundle.LoadAsset<GameObject>(modification.prefabName);
				var missingBone = data.colliders.Select(c => c.bone).Prepend(modification.parentBoneName).FirstOrDefault(b => !FindBone(b));
				if (!prefab || missingBone != null)
				{
					InstanceLogger.LogWarning($"Skipped \"{modification.prefabName}\": {(prefab ? $"no bone \"{missingBone}\" on {model.name}" : "no such prefab in the bundle")}");
					continue;
				}
				var chain = UnityEngine.Object.Instantiate(prefab, FindBone(modification.parentBoneName));
				attachment.objects.Add(chain);
				var chainTransforms = chain.GetComponentsInChildren<Transform>(true);
				var dynamicBone = chain.AddComponent<DynamicBone>();
				dynamicBone.m_Root = chainTransforms.FirstOrDefault(t => t.name == data.rootName);
				dynamicBone.m_Damping = data.damping;
				dynamicBone.m_DampingDistrib = data.dampingDistrib;
				dynamicBone.m_Elasticity = data.elasticity;
				dynamicBone.m_ElasticityDistrib = data.elasticityDistrib;
				dynamicBone.m_Stiffness = data.stiffness;
				dynamicBone.m_StiffnessDistrib = data.stiffnessDistrib;
				dynamicBone.m_Inert = data.inert;
				dynamicBone.m_InertDistrib = data.inertDistrib;
				dynamicBone.m_Radius = data.radius;
				dynamicBone.m_RadiusDistrib = data.radiusDistrib;
				dynamicBone.m_EndLength = data.endLength;
				dynamicBone.m_EndOffset = data.endOffset;
				dynamicBone.m_Gravity = data.gravity;
				dynamicBone.m_Force = data.force;
				dynamicBone.m_FreezeAxis = data.freezeAxis;
				dynamicBone.m_Exclusions = data.exclusions.Select(exclusion => chainTransforms.First(t => t.name == exclusion)).ToList();
				dynamicBone.m_Colliders = data.colliders.Select(colliderData =>
				{
					var collider = FindBone(colliderData.bone).gameObject.AddComponent<DynamicBoneCollider>();
					collider.m_Direction = colliderData.direction;
					collider.m_Center = colliderData.center;
					collider.m_Bound = colliderData.bound;
					collider.m_Radius = colliderData.radius;
					collider.m_Height = colliderData.height;
					attachment.objects.Add(collider);
					return collider;
				}).ToList();
				bones.InsertRange(Math.Min(boneIndex, bones.Count), chainTransforms);
			}
			attachment.renderer.bones = bones.ToArray();
			attachments[model] = attachment;
		}
	}
}
