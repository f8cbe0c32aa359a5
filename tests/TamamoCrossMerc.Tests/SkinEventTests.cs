/*
 * Checks the skin's effects on a spawned MercBody: item display overrides, bone and light changes
 * when the skin is applied, expression layers driven by health, damage and death, and voice lines
 * held back by cooldowns and by the active skin. The constructor gives each test a fresh body, and
 * the clock only moves when a test adds to Time.time. The Hit and Frame helpers feed it events and
 * frames. Assertions read ExpressionController.playing for faces and AkSoundEngine.postedEvents
 * for sounds.
 */
using System.Collections.Generic;
using System.Linq;
using GameHost;
using MwSkinAdditions;
using R2API;
using RoR2;
using RoR2BepInExPack.GameAssetPaths.Version_1_39_0;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace TamamoCrossMerc.Tests
{
	public class SkinEventTests
	{
		private readonly GameObject body;
		private readonly CharacterBody characterBody;

		/// <summary>
		/// A new MercBody in a run wearing the skin, with every earlier voice cooldown over.
		/// </summary>
		public SkinEventTests()
		{
			Game.Load();
			Time.time += 100f;
			body = Game.SpawnBody();
			characterBody = body.GetComponent<CharacterBody>();
			Game.SkinController(body).ApplySkin(1);
			// Cleared after ApplySkin so that Single and Empty checks count only the events each
			// test raises.
			AkSoundEngine.postedEvents.Clear();
		}

		/// <summary>
		/// Returns the blend shape name on a layer, or null when nothing plays there; the tests
		/// read eyes from layer 0, brows from 1, mouth from 2 and ears from 3.
		/// </summary>
		private string Face(int layer) => body.GetComponent<ExpressionController>().playing.TryGetValue(layer, out var playing) ? playing.animation.blendShapeName : null;

		private void Hit(float healthFraction)
		{
			// The fraction is set before the event is raised, so the handler sees the post-hit
			// health.
			characterBody.healthComponent.combinedHealthFraction = healthFraction;
			GlobalEventManager.onServerDamageDealt(new DamageReport { victim = characterBody.healthComponent, victimBody = characterBody });
		}

		private void Frame(float seconds)
		{
			// Moves the clock first, so the one Update call both ends expressions that ran out and
			// starts new ones.
			Time.time += seconds;
			body.GetComponent<ExpressionController>().Update();
		}

		[Fact]
		public void ItemDisplaysAreOverriddenForTheSkin()
		{
			// Index 1 is the same skin that the constructor applies with ApplySkin(1).
			var skin = Game.SkinController(Game.bodyPrefab).skins[1];
			DisplayRuleGroup Override(string item) => SkinIDRS.GetGroupOverride(skin, Addressables.LoadAssetAsync<ItemDef>(item).WaitForCompletion());
			var glasses = Override(RoR2_Base_CritGlasses.CritGlasses_asset).rules.Single();
			Assert.Equal(("DisplayGlasses", "Head", 0.1385f), (glasses.followerPrefab.name, glasses.childName, glasses.localPos.z));
			Assert.Equal("DisplayGlassesVoid", Override(RoR2_DLC1_CritGlassesVoid.CritGlassesVoid_asset).rules.Single().followerPrefab.name);
			// Hoof gets two rules; the second has no child name and a RightCalf limb mask.
			Assert.Equal(new[] { "CalfR", null }, Override(RoR2_Base_Hoof.Hoof_asset).rules.Select(r => r.childName));
			Assert.Equal(LimbFlags.RightCalf, Override(RoR2_Base_Hoof.Hoof_asset).rules[1].limbMask);
			Assert.Equal(new[] { "DisplaySunHead", "DisplaySunHeadNeck" }, Override(RoR2_DLC1_LunarSun.LunarSun_asset).rules.Take(2).Select(r => r.followerPrefab.name));
			Assert.Equal(LimbFlags.Head, Override(RoR2_DLC1_LunarSun.LunarSun_asset).rules[2].limbMask);
			// Swapping "Hoof" for "Feather" in the path loads an item with no override, so its
			// group has null rules.
			Assert.Null(Override(RoR2_Base_Hoof.Hoof_asset.Replace("Hoof", "Feather")).rules);
		}

		[Fact]
		public void SkinAppliedInTheLobbyAndInARunHidesTheLightsAndReshapesTheBones()
		{
			var lobby = Game.SpawnModel();
			Game.SkinController(lobby).ApplySkin(1);
			// The lobby model hides only "Point Light (1)"; the in-run model below hides "Point
			// Light" instead.
			Assert.False(lobby.transform.Find(Game.Chest + "/Point Light (1)").gameObject.activeSelf);
			Assert.True(lobby.transform.Find(Game.Chest + "/Point Light").gameObject.activeSelf);
			Assert.Equal(("Play_TamamoCross_SkinAppliedLobby_1", lobby), AkSoundEngine.postedEvents.Single());

			var model = body.GetComponent<ModelLocator>().modelTransform;
			Assert.False(model.Find(Game.Chest + "/Point Light").gameObject.activeSelf);
			Assert.Equal(0.72f, model.Find(Game.Chest + "/clavicle.r/upper_arm.r").localScale.x);
			var sword = model.Find(Game.Chest + "/clavicle.l/upper_arm.l/lower_arm.l/hand.l/SwordBase");
			// parent.parent.parent is upper_arm.l, so both upper arms share the 0.72 scale, and
			// the sword now sits under hand.l rather than SwingCenter.
			Assert.Equal((0.72f, -0.05f), (sword.parent.parent.parent.localScale.x, sword.localPosition.y));
			Assert.Null(model.Find(Game.Chest + "/SwingCenter/SwordBase"));
			Assert.Equal((0.242322f, 0.1344895f), (model.Find(Game.Chest + "/neck").localPosition.y, model.Find(Game.Chest + "/neck/head").localPosition.y));
		}

		[Fact]
		public void SkinBlinksEveryFewSecondsAtFullHealthOutOfCombat()
		{
			var starts = new HashSet<float>();
			// 200 frames of 0.05 s give 10 s; distinct start times on layer -1 count separate
			// blinks.
			for (var frame = 0; frame < 200; frame++)
			{
				Frame(0.05f);
				if (body.GetComponent<ExpressionController>().playing.TryGetValue(-1, out var playing) && playing.animation.blendShapeName == "EyesBlink")
				{
					starts.Add(playing.startTime);
				}
			}
			Assert.True(starts.Count >= 2);
		}

		[Fact]
		public void HitFaceShowsAboveAQuarterHealthAndNotAtItWhileTheLowHealthSetPlays()
		{
			// 0.4 is above a quarter, so the hit face appears at once and is gone after one
			// second.
			Hit(0.4f);
			Assert.Equal("EyesHighBlink", Face(0));
			Frame(1f);
			Assert.Null(Face(0));
			// At exactly 0.25 no hit face shows; the low-health set only starts on the next frame.
			Hit(0.25f);
			Assert.Null(Face(0));
			Frame(0.1f);
			Assert.Equal(("EyesDisappointed", "MouthHurt", "EarsSad"), (Face(0), Face(2), Face(3)));
			characterBody.healthComponent.combinedHealthFraction = 1f;
			Frame(0.1f);
			Assert.Null(Face(0));
		}

		[Fact]
		public void DeathFaceOutlastsLowerPriorities()
		{
			// Puts the body in combat at low health so the low-health set is running before death
			// and level-up arrive.
			characterBody.outOfCombat = false;
			characterBody.healthComponent.combinedHealthFraction = 0.1f;
			Frame(0.1f);
			GlobalEventManager.onCharacterDeathGlobal(new DamageReport { victim = characterBody.healthComponent, victimBody = characterBody });
			GlobalEventManager.onCharacterLevelUp(characterBody);
			Frame(60f);
			Assert.Equal(("EyesHighBlink", "BrowsSoft", "MouthOpen"), (Face(0), Face(1), Face(2)));
			// The only sound posted is the death line, so the level-up adds none.
			Assert.Equal("Play_TamamoCross_Death_1", AkSoundEngine.postedEvents.Single().eventName);
		}

		[Fact]
		public void DamageAndSpecialShareOneGroupCooldown()
		{
			// Hits repeat, up to 100 times, until the first damage line posts, because a single
			// hit need not post one.
			for (var i = 0; i < 100 && AkSoundEngine.postedEvents.Count == 0; i++)
			{
				Hit(0.9f);
			}
			var line = global::TamamoCrossMercPlugin.MwSkinEvents.damage.voices.Single(v => v.eventName == AkSoundEngine.postedEvents.Single().eventName);
			// Waiting out the line's length plus 0.1 s means that only the shared group cooldown
			// can still block the 100 Special uses.
			Time.time += line.length + 0.1f;
			for (var i = 0; i < 100; i++)
			{
				GlobalEventManager.onSkillUsed(characterBody, SkillSlot.Special);
			}
			Assert.Single(AkSoundEngine.postedEvents);
			// After 8 more seconds the group cooldown is over, so a Special line can post.
			Time.time += 8f;
			for (var i = 0; i < 100 && AkSoundEngine.postedEvents.Count == 1; i++)
			{
				GlobalEventManager.onSkillUsed(characterBody, SkillSlot.Special);
			}
			Assert.StartsWith("Play_TamamoCross_Special_", AkSoundEngine.postedEvents.Last().eventName);
		}

		[Fact]
		public void UtilityLinePlaysThroughTheStaticCallWithoutAVoiceController()
		{
			Object.Destroy(body.GetComponent<VoiceController>());
			GlobalEventManager.onSkillUsed(characterBody, SkillSlot.Utility);
			GlobalEventManager.onSkillUsed(characterBody, SkillSlot.Utility);
			// Both back-to-back calls post on the body even with the VoiceController destroyed.
			Assert.Equal(new[] { ("Play_TamamoCross_Utility_1", body), ("Play_TamamoCross_Utility_1", body) }, AkSoundEngine.postedEvents);
		}

		[Fact]
		public void BodyInTheDefaultSkinGetsNoEvent()
		{
			// Back on skin 0, neither sounds nor expressions follow skill use, death or shrine
			// failure.
			Game.SkinController(body).ApplySkin(0);
			GlobalEventManager.onSkillUsed(characterBody, SkillSlot.Utility);
			GlobalEventManager.onCharacterDeathGlobal(new DamageReport { victim = characterBody.healthComponent, victimBody = characterBody });
			GlobalEventManager.onShrineFailure(characterBody);
			Assert.Empty(AkSoundEngine.postedEvents);
			Assert.Empty(body.GetComponent<ExpressionController>().playing);
			var other = Game.SpawnBody();
			GlobalEventManager.onSkillUsed(other.GetComponent<CharacterBody>(), SkillSlot.Utility);
			Assert.Empty(AkSoundEngine.postedEvents);
			// A body that never wore the skin gets no ExpressionController at all.
			Assert.Null(other.GetComponent<ExpressionController>());
		}
	}
}
