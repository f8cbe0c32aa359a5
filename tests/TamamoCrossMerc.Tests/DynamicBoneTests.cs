/*
 * Checks that applying skin 1 to a spawned model attaches the dynamic bone chains and their
 * colliders and grows the mesh's bone array, and that applying skin 0 takes all of it away again.
 * The model and skin controller come from the Game host helpers, and Game.Load runs before every
 * test.
 */
using System.Linq;
using GameHost;
using UnityEngine;
using Xunit;

namespace TamamoCrossMerc.Tests
{
	public class DynamicBoneTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so Game.Load runs again before every test.
		/// </summary>
		public DynamicBoneTests() => Game.Load();

		/// <summary>
		/// Find gives null when there is no child named MercMesh, and the GetComponent call would
		/// then throw.
		/// </summary>
		private static SkinnedMeshRenderer MercMesh(GameObject model) => model.transform.Find("MercMesh").GetComponent<SkinnedMeshRenderer>();

		[Fact]
		public void ApplyingTheSkinAttachesAll21ChainsWithTheirDataAtTheirBoneIndices()
		{
			var model = Game.SpawnModel();
			// Index 1 is the added skin. ApplySkin runs the skin to its end before it returns, so
			// the chains must already be there when it does.
			Game.SkinController(model).ApplySkin(1);
			var chains = model.GetComponentsInChildren<DynamicBone>(true);
			Assert.Equal(21, chains.Length);
			var belt = chains.Single(c => c.name == "Sp_Hi_Belt0_L_00");
			Assert.Equal(("pelvis", 0.25f, 0.04f, 0.04f, 0.3f, 0.03f), (belt.transform.parent.name, belt.m_Damping, belt.m_Elasticity, belt.m_Stiffness, belt.m_Inert, belt.m_Radius));
			// ClampForever keeps the last key's value past the end of the curve.
			Assert.Equal(new[] { 0.9969406f, 0.1870819f, 0.006154645f }, belt.m_StiffnessDistrib.keys.Select(k => k.value));
			Assert.Equal(WrapMode.ClampForever, belt.m_StiffnessDistrib.postWrapMode);
			var collider = belt.m_Colliders.Single();
			Assert.Equal(("pelvis", DynamicBoneCollider.Direction.Y, 0.4f, DynamicBoneCollider.Bound.Outside, 0.3f, 1f), (collider.name, collider.m_Direction, collider.m_Center.y, collider.m_Bound, collider.m_Radius, collider.m_Height));
			var ribbon = chains.Single(c => c.name == "Sp_He_Ribbon0_L_00");
			// The ribbon hangs from head but collides with the pelvis and chest colliders, in that
			// order.
			Assert.Equal(("head", "pelvis", "chest"), (ribbon.transform.parent.name, ribbon.m_Colliders[0].name, ribbon.m_Colliders[1].name));
			var bones = MercMesh(model).bones;
			// The skin brings the bones array from its earlier length to 141. The chain roots sit
			// inside it, and the belt root is the same object as entry 129.
			Assert.Equal(141, bones.Length);
			Assert.Equal(("Ear_01_L", "Sp_He_Ribbon0_R_00", "Sp_Hi_Belt0_L_00", "Sp_Hi_Tail0_B_00"), (bones[31].name, bones[56].name, bones[129].name, bones[132].name));
			Assert.Same(belt.m_Root, bones[129]);
		}

		[Fact]
		public void ApplyingTheSkinTwiceLeavesOneSetAndTheDefaultSkinRemovesItAll()
		{
			var body = Game.SpawnBody();
			var model = body.GetComponent<RoR2.ModelLocator>().modelTransform.gameObject;
			// The array is taken before any skin is applied, so that the Assert.Same further down
			// can demand this very instance back and not an equal copy.
			var bones = MercMesh(model).bones;
			Game.SkinController(body).ApplySkin(1);
			// A second apply must not stack a second set: the counts of 21, 9 and 141 stay the
			// same.
			Game.SkinController(body).ApplySkin(1);
			Assert.Equal(21, model.GetComponentsInChildren<DynamicBone>(true).Length);
			Assert.Equal(9, model.GetComponentsInChildren<DynamicBoneCollider>(true).Length);
			Assert.Equal(141, MercMesh(model).bones.Length);
			Game.SkinController(body).ApplySkin(0);
			Assert.Empty(model.GetComponentsInChildren<DynamicBone>(true));
			Assert.Empty(model.GetComponentsInChildren<DynamicBoneCollider>(true));
			Assert.Same(bones, MercMesh(model).bones);
			Assert.Equal("mdlMercMesh", MercMesh(model).sharedMesh.name);
		}
	}
}
