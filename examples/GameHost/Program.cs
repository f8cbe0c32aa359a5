/*
 * The start: plays the game and the mod loader around the plug-in, and prints what it did.
 */
using System;
using System.Linq;
using MwSkinAdditions;
using R2API;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2BepInExPack.GameAssetPaths.Version_1_39_0;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace GameHost
{
	public static class Program
	{
		public static void Main()
		{
			Console.WriteLine("== Loading the plug-in");
			Game.Load();
			// The catalog body's skins. MakeModel gave the prefab a single default skin, so any
			// later entry was added during Load. The last entry is the skin that all the lines
			// below look at.
			var skins = Game.SkinController(Game.bodyPrefab).skins;
			var skin = skins.Last();
			Console.WriteLine("== MercBody skins");
			foreach (var s in skins)
			{
				var material = s.skinDefParams.rendererInfos[0].defaultMaterial;
				// A null shader prints as "none". The meshes list pairs each mesh replacement's
				// renderer name with its mesh name.
				Console.WriteLine($"{s.name} ({s.nameToken}), base skins [{string.Join(", ", s.baseSkins.Select(b => b.name))}], material {material.name} with shader {material.shader?.name ?? "none"}, meshes [{string.Join(", ", s.skinDefParams.meshReplacements.Select(m => $"{m.renderer.name}: {m.mesh.name}"))}]");
			}
			Console.WriteLine($"== Name string: {Game.language.GetLocalizedStringByToken(skin.nameToken)}");
			// The same token is looked up again after a second LoadStrings, so the two lines show
			// its value before and after the reload.
			Game.language.LoadStrings();
			Console.WriteLine($"after reloading the language: {Game.language.GetLocalizedStringByToken(skin.nameToken)}");
			Console.WriteLine("== Voice volume set to 40 in the settings menu");
			// Single throws unless exactly one SliderOption is registered. Setting the value
			// raises SettingChanged, which calls Options.OnLoadFinished, so SetRTPCValue is set to
			// 40 and printed.
			ModSettingsManager.options.OfType<SliderOption>().Single().configEntry.Value = 40f;

			Console.WriteLine("== Item display overrides");
			foreach (var item in new[] { RoR2_Base_CritGlasses.CritGlasses_asset, RoR2_DLC1_CritGlassesVoid.CritGlassesVoid_asset, RoR2_Base_Hoof.Hoof_asset, RoR2_DLC1_LunarSun.LunarSun_asset })
			{
				var rules = SkinIDRS.GetGroupOverride(skin, Addressables.LoadAssetAsync<ItemDef>(item).WaitForCompletion()).rules;
				// Limb-mask rules have no follower prefab, so they print only their mask. Every
				// other rule prints its prefab, child name and local position.
				Console.WriteLine($"{item}: " + string.Join("; ", rules.Select(r => r.ruleType == ItemDisplayRuleType.LimbMask ? $"limb mask {r.limbMask}" : $"{r.followerPrefab.name} on {r.childName} at {r.localPos}")));
			}

			Console.WriteLine("== Lobby: the skin on the display model");
			// SpawnModel has no CharacterBody above it. EventSub.OnSkinApplied therefore raises
			// SkinAppliedLobby and puts its controllers on the model itself.
			var lobbyModel = Game.SpawnModel();
			Game.SkinController(lobbyModel).ApplySkin(skins.Length - 1);
			PrintChains(lobbyModel);
			Console.WriteLine($"Point Light (1) active: {lobbyModel.transform.Find(Game.Chest + "/Point Light (1)").gameObject.activeSelf}");

			Console.WriteLine("== Run: the skin on a MercBody");
			// Inside a MercBody, OnSkinApplied finds a CharacterBody parent. It raises
			// SkinAppliedRun and puts the ExpressionController on the body, where Step looks for
			// it.
			var body = Game.SpawnBody();
			var model = body.GetComponent<ModelLocator>().modelTransform;
			Game.SkinController(body).ApplySkin(skins.Length - 1);
			PrintChains(model.gameObject);
			Console.WriteLine($"Point Light active: {model.Find(Game.Chest + "/Point Light").gameObject.activeSelf}");
			var armature = model.Find("MercArmature");
			Console.WriteLine($"upper_arm.l scale {model.Find(Game.Chest + "/clavicle.l/upper_arm.l").localScale}, upper_arm.r scale {model.Find(Game.Chest + "/clavicle.r/upper_arm.r").localScale}");
			// SwordBase is searched by name across the whole armature, not by its path. A
			// BoneTransformation with a parentPath can reparent it, and then the fixed path would
			// no longer find it.
			var sword = armature.gameObject.GetComponentsInChildren<Transform>(true).First(t => t.name == "SwordBase");
			Console.WriteLine($"SwordBase under {sword.parent.name} at {sword.localPosition}; neck at {model.Find(Game.Chest + "/neck").localPosition}, head at {model.Find(Game.Chest + "/neck/head").localPosition}");

			Console.WriteLine("== Run: game events, after each what plays on the face");
			var characterBody = body.GetComponent<CharacterBody>();
			// One report serves both hits. Only the health fraction changes between them.
			var report = new DamageReport { victim = characterBody.healthComponent, victimBody = characterBody };
			// The second body keeps the default skin. Its events are used at the end to show that
			// Wears filters them out.
			var other = Game.SpawnBody();
			// This flag only shows up through the Update call inside Step.
			Step("a frame in combat", body, () => characterBody.outOfCombat = false);
			Step("a hit at 40 % health", body, () =>
			{
				characterBody.healthComponent.combinedHealthFraction = 0.4f;
				GlobalEventManager.onServerDamageDealt(report);
			});
			Step("a hit at 20 % health, then a frame", body, () =>
			{
				characterBody.healthComponent.combinedHealthFraction = 0.2f;
				GlobalEventManager.onServerDamageDealt(report);
			});
			Step("level-up", body, () => GlobalEventManager.onCharacterLevelUp(characterBody));
			Step("an item", body, () => GlobalEventManager.onItemGiven(characterBody, (ItemIndex)7));
			Step("a shrine failure", body, () => GlobalEventManager.onShrineFailure(characterBody));
			Step("a holdout zone charged", body, () => GlobalEventManager.onHoldoutZoneCharged(characterBody));
			Step("utility skill", body, () => GlobalEventManager.onSkillUsed(characterBody, SkillSlot.Utility));
			Step("special skill", body, () => GlobalEventManager.onSkillUsed(characterBody, SkillSlot.Special));
			Step("Mithrix defeated, once the special line has ended", body, () =>
			{
				// Added on top of the 1.3 s that Step already advanced, so 1.8 s pass between the
				// special-skill event and this one.
				Time.time += 0.5f;
				GlobalEventManager.onMithrixDefeated(characterBody);
			});
			Step("death, 5 s after the last step", body, () =>
			{
				Time.time += 5f;
				GlobalEventManager.onCharacterDeathGlobal(report);
			});
			// Counting from this point isolates the voice events posted for the default-skin body.
			var posted = AkSoundEngine.postedEvents.Count;
			var otherBody = other.GetComponent<CharacterBody>();
			GlobalEventManager.onSkillUsed(otherBody, SkillSlot.Utility);
			GlobalEventManager.onCharacterDeathGlobal(new DamageReport { victim = otherBody.healthComponent, victimBody = otherBody });
			// EventSub.OnSkinApplied returns early for any other skin, so its own controllers are
			// never added to this body.
			Console.WriteLine($"a body in the default skin, after utility and death: {AkSoundEngine.postedEvents.Count - posted} voice events, expression controller: {other.GetComponent<ExpressionController>() != null}");

			Console.WriteLine("== The default skin again");
			// SkinDefApply first destroys what was attached to each model and restores the
			// renderer's old bones. It attaches again only for skins given to AddSkinDef.
			Game.SkinController(lobbyModel).ApplySkin(0);
			Game.SkinController(body).ApplySkin(0);
			PrintChains(lobbyModel);
			PrintChains(model.gameObject);
		}

		private static void PrintChains(GameObject model)
		{
			// The true argument includes inactive children, so chains under disabled objects are
			// counted too.
			var chains = model.GetComponentsInChildren<DynamicBone>(true);
			var renderer = model.transform.Find("MercMesh").GetComponent<SkinnedMeshRenderer>();
			Console.WriteLine($"{model.name}: {chains.Length} chains, {renderer.bones.Length} bones on MercMesh, mesh {renderer.sharedMesh.name}, material {renderer.sharedMaterial.name}");
			foreach (var chain in chains)
			{
				// IndexOf gives -1 when the root is not among the renderer's bones, for example a
				// null root when rootName matched nothing. Attach inserts at Math.Min(boneIndex,
				// count). With the 120 padded bones of MakeModel, a first chain asking for index
				// 200 lands at 120.
				Console.WriteLine($"  {chain.name} under {chain.transform.parent.name}, root {chain.m_Root.name}, bone index {Array.IndexOf(renderer.bones, chain.m_Root)}, colliders [{string.Join(", ", chain.m_Colliders.Select(c => c.name))}]");
			}
			// The default skin has no such chain, so the belt lines are skipped for it.
			var belt = chains.FirstOrDefault(chain => chain.name == "Sp_Hi_Belt0_L_00");
			if (belt != null)
			{
				// Key times and values are rounded to at most three decimals.
				Console.WriteLine($"  belt stiffness {belt.m_Stiffness}, curve [{string.Join(", ", belt.m_StiffnessDistrib.keys.Select(k => $"{k.time:0.###}: {k.value:0.###}"))}] {belt.m_StiffnessDistrib.preWrapMode}/{belt.m_StiffnessDistrib.postWrapMode}");
				foreach (var collider in belt.m_Colliders)
				{
					Console.WriteLine($"  belt collider on {collider.name}: {collider.m_Direction}, center {collider.m_Center}, {collider.m_Bound}, radius {collider.m_Radius}, height {collider.m_Height}");
				}
			}
		}

		/// <summary>
		/// Raises one event, then lets 1.3 s pass in one frame, and prints each face layer both times.
		/// </summary>
		private static void Step(string what, GameObject body, Action raise)
		{
			Console.WriteLine($"-- {what}");
			// Handlers run synchronously inside raise, so the first Print shows what the event
			// started before any time passes.
			raise();
			var expressions = body.GetComponent<ExpressionController>();
			Print(expressions);
			// One Update after 1.3 s removes each animation whose animationTime, hold and fadeOut
			// add up to 1.3 s or less. For example, an animation totalling 1.0 s is gone, while
			// one totalling 2.0 s still plays. The same Update then runs blinks and idle sets.
			Time.time += 1.3f;
			expressions.Update();
			Console.Write("   1.3 s later: ");
			Print(expressions);
		}

		private static void Print(ExpressionController expressions)
		{
			// Layers are sorted by key so the output order does not depend on dictionary order.
			Console.WriteLine(expressions.playing.Count == 0 ? "nothing plays" : string.Join(", ", expressions.playing.OrderBy(p => p.Key).Select(p => $"layer {p.Key}: {p.Value.animation.blendShapeName} ({p.Value.animation.priority})")));
		}
	}
}
