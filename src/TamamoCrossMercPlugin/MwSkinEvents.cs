/*
 * Gives one skin its own item placements, bone reshaping, facial expressions and voice lines.
 * CreateVoiceGroups must run before Init, since Init copies the static voiceGroups array into the
 * options it hands to EventSub. Init, called with the added SkinDef, first registers the item
 * display overrides. It then builds an EventSub from bone, blink, idle-expression and voice
 * settings, and subscribes handlers that hide a light, play one-shot expressions and trigger voice
 * lines. Each handler looks for the body's ExpressionController or VoiceController and skips its
 * work when that component is absent.
 */
using TamamoCrossMerc;
using MwSkinAdditions;
using R2API;
using RoR2;
using RoR2BepInExPack.GameAssetPaths.Version_1_39_0;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace TamamoCrossMercPlugin
{
    public static class MwSkinEvents
    {
        /// <summary>
        /// Filled by CreateVoiceGroups and read once by Init; until CreateVoiceGroups has run it is
        /// null, and Init would pass that null into the options.
        /// </summary>
        public static VoiceGroup[] voiceGroups;
        /// <summary>
        /// Registers per-item display overrides for this skinDef only, so the listed items sit on
        /// this model instead of at the body's default placements. Every asset is loaded with
        /// WaitForCompletion, which blocks until the Addressables load finishes, so this call
        /// stalls until all nine assets are ready.
        /// </summary>
        private static void UpdateIDRS(SkinDef skinDef)
        {
            DisplayRuleGroup itemGlasses = new DisplayRuleGroup
            {
                rules = new[]
                    {
                        new ItemDisplayRule
                        {
                            // ParentedPrefab attaches the glasses under the child transform named
                            // Head; position, angles and scale are relative to that transform, so
                            // the glasses follow the head bone.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            childName = "Head",
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_CritGlasses.DisplayGlasses_prefab).WaitForCompletion(),
                            localPos = new Vector3(-0.00269f, 0.07073f, 0.1385f),
                            localAngles = new Vector3(-0.00001f, 0.46646f, 0f),
                            localScale = new Vector3(0.28f, 0.24f, 0.33288f)
                        }
                    }
            };
            // Keyed by the ItemDef rather than the display prefab, so the override applies
            // whenever that item is held.
            SkinIDRS.AddGroupOverride(skinDef, Addressables.LoadAssetAsync<ItemDef>(RoR2_Base_CritGlasses.CritGlasses_asset).WaitForCompletion(), itemGlasses);
            DisplayRuleGroup itemGlassesVoid = new DisplayRuleGroup
            {
                rules = new[]
                    {
                        new ItemDisplayRule
                        {
                            // Same placement as the plain glasses, set slightly higher and further
                            // forward (y 0.08071 against 0.07073, z 0.1525 against 0.1385) and a
                            // little larger.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            childName = "Head",
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC1_CritGlassesVoid.DisplayGlassesVoid_prefab).WaitForCompletion(),
                            localPos = new Vector3(-0.00273f, 0.08071f, 0.1525f),
                            localAngles = new Vector3(-0.00001f, 0.46646f, 0f),
                            localScale = new Vector3(0.33437f, 0.24601f, 0.34121f)
                        }
                    }
            };
            SkinIDRS.AddGroupOverride(skinDef, Addressables.LoadAssetAsync<ItemDef>(RoR2_DLC1_CritGlassesVoid.CritGlassesVoid_asset).WaitForCompletion(), itemGlassesVoid);
            DisplayRuleGroup itemHoof = new DisplayRuleGroup
            {
                rules = new[]
                    {
                        new ItemDisplayRule
                        {
                            // The hoof is parented to CalfR, and the second rule masks the
                            // RightCalf limb so the hoof is shown in its place.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            childName = "CalfR",
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_Hoof.DisplayHoof_prefab).WaitForCompletion(),
                            localPos = new Vector3(-0.02374f, 0.31609f, -0.08723f),
                            localAngles = new Vector3(63.7409f, 8.96792f, 356.9327f),
                            localScale = new Vector3(0.09f, 0.09f, 0.065f),
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.LimbMask,
                            limbMask = LimbFlags.RightCalf
                        }
                    }
            };
            SkinIDRS.AddGroupOverride(skinDef, Addressables.LoadAssetAsync<ItemDef>(RoR2_Base_Hoof.Hoof_asset).WaitForCompletion(), itemHoof);
            DisplayRuleGroup itemSun = new DisplayRuleGroup
            {
                rules = new[]
                    {
                        new ItemDisplayRule
                        {
                            // Two prefabs, one under Head and one under Neck, plus a Head limb
                            // mask; the head prefab keeps unit scale and zero rotation and is only
                            // lifted 0.105 and moved 0.03 forward.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            childName = "Head",
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC1_LunarSun.DisplaySunHead_prefab).WaitForCompletion(),
                            localPos = new Vector3(0f, 0.105f, 0.03f),
                            localAngles = new Vector3(0f, 0f, 0f),
                            localScale = new Vector3(1f, 1f, 1f)
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            childName = "Neck",
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC1_LunarSun.DisplaySunHeadNeck_prefab).WaitForCompletion(),
                            localPos = new Vector3(0.00585f, 0.03904f, -0.01826f),
                            localAngles = new Vector3(3.45865f, 49.88681f, 7.08769f),
                            localScale = new Vector3(1f, 1f, 1f)
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.LimbMask,
                            limbMask = LimbFlags.Head
                        },
                    }
            };
            SkinIDRS.AddGroupOverride(skinDef, Addressables.LoadAssetAsync<ItemDef>(RoR2_DLC1_LunarSun.LunarSun_asset).WaitForCompletion(), itemSun);
        }
        /// <summary>
        /// Handler for the plugin's skin-added event; the sender argument is ignored. The display
        /// overrides are registered first, and voiceGroups must already be built by
        /// CreateVoiceGroups because it is read here into the options.
        /// </summary>
        public static void Init(object _, TamamoCrossMerc.TamamoCrossMercPlugin.SkinAddedArgs skinAddedArgs)
        {
            UpdateIDRS(skinAddedArgs.skinDef);
            EventSubOptions eventSubOptions = new EventSubOptions
            {
                boneTransformations = new[]
                {
                            new BoneTransformation(
                                "MercArmature/ROOT/base/stomach/chest/clavicle.l/upper_arm.l",
                                Vector3.one * 0.72f,
                                Vector3.zero,
                                null),
                            new BoneTransformation(
                                "MercArmature/ROOT/base/stomach/chest/clavicle.r/upper_arm.r",
                                Vector3.one * 0.72f,
                                Vector3.zero,
                                null),
                            new BoneTransformation(
                                "MercArmature/ROOT/base/stomach/chest/SwingCenter/SwordBase",
                                Vector3.one,
                                Vector3.down * 0.05f,
                                "MercArmature/ROOT/base/stomach/chest/clavicle.l/upper_arm.l/lower_arm.l/hand.l"),
                            new BoneTransformation(
                                "MercArmature/ROOT/base/stomach/chest/neck",
                                Vector3.one,
                                new Vector3(0f, 0.242322f, 0f),
                                "MercArmature/ROOT/base/stomach/chest"),
                            new BoneTransformation(
                                "MercArmature/ROOT/base/stomach/chest/neck/head",
                                Vector3.one,
                                new Vector3(0f, 0.1344895f, 0f),
                                "MercArmature/ROOT/base/stomach/chest/neck")
                },
                blinkAnimations = new BlendShapeAnimation[]
                {
                            new BlinkBlendShapeAnimation("MercMesh", "EyesBlink", -1, 0, 0.1f, 0f, 0.1f, false)
                },
                voiceGroups = voiceGroups,
                conditionalIdleAnimations = new[]
                {
                            new IdleAnimation(new BlendShapeAnimation[]
                            {
                                new BlendShapeAnimation("MercMesh", "BrowsAngee", 1, -2, animationTime: 0.3f, hold: float.PositiveInfinity, fadeOut: 0.3f),
                                new BlendShapeAnimation("MercMesh", "MouthSmile", 2, -2, animationTime: 0.3f, hold: float.PositiveInfinity, fadeOut: 0.3f)
                            }, InCombat, true),
                            new IdleAnimation(new BlendShapeAnimation[]
                            {
                                // Eyes
                                new BlendShapeAnimation("MercMesh", "EyesDisappointed", 0, -1, animationTime: 0.3f, hold: float.PositiveInfinity, fadeOut: 0.3f, blinkIn: true),
                                new BlendShapeAnimation("MercMesh", "BrowsSoft", 1, -1, animationTime: 0.3f, hold: float.PositiveInfinity, fadeOut: 0.3f),
                                new BlendShapeAnimation("MercMesh", "MouthHurt", 2, -1, animationTime: 0.3f, hold: float.PositiveInfinity, fadeOut: 0.3f),
                                new BlendShapeAnimation("MercMesh", "EarsSad", 3, -1, animationTime: 0.3f, hold: float.PositiveInfinity, fadeOut: 0.3f)
                            }, LowHealth, true)
                },
#pragma warning disable CS0618
                useAnimations = true
#pragma warning restore CS0618
            };
            // The two conditional idle sets pass InCombat and LowHealth as predicates over the
            // ExpressionController. Their shapes have an infinite hold, so they stay until the
            // controller fades them out over 0.3. In this file each third-argument index goes with
            // one group of shape names: 0 with Eyes, 1 with Brows, 2 with Mouth and 3 with Ears.
            EventSub eventSub = new EventSub(skinAddedArgs.skinDef, eventSubOptions);
            eventSub.SkinAppliedLobby += HideLightsLobby;
            eventSub.SkinAppliedRun += HideLightsRun;
            // The two skin-applied light handlers are attached before Init; every other handler is
            // attached after it.
            eventSub.Init();
            // Several events get more than one handler: TakeDamage and Death each get an
            // expression handler here and voice handlers below. One expression method serves
            // level-up, Mithrix defeat and charged holdout zones.
            eventSub.TakeDamage += ExpressionOnHit;
            eventSub.Death += ExpressionOnDeath;
            eventSub.ShrineFailure += ExpressionOnShrineFailure;
            eventSub.LevelUp += ExpressionOnHoldoutOnLevelOnMithrix;
            eventSub.MithrixDefeat += ExpressionOnHoldoutOnLevelOnMithrix;
            eventSub.HoldoutZoneCharged += ExpressionOnHoldoutOnLevelOnMithrix;
            eventSub.GetItem += ExpressionOnItem;
            // Each voice handler checks that body still exists, using Unity's overloaded truth
            // test, and that it carries a VoiceController; otherwise no line is played.
            eventSub.TakeDamage += delegate (GameObject body, DamageReport damageReport)
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(damage, body, 0.3f);
                }
            };
            eventSub.Death += delegate (GameObject body)
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(death, body, 1f);
                }
            };
            eventSub.Death += delegate (GameObject body)
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(death, body, 1f);
                }
            };
            eventSub.MithrixDefeat += delegate (GameObject body)
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(mithrixDefeat, body, 1f);
                }
            };
            // Utility calls the static PlayRandomSoundServer instead of a controller's TryPlay
            // method, so it does not need a VoiceController on the body. Its group in
            // CreateVoiceGroups has both delays set to -1.
            eventSub.UseUtility += delegate (GameObject body)
            {
                if (body)
                {
                    VoiceController.PlayRandomSoundServer(utility, body, null);
                }
            };
            eventSub.UseSpecial += delegate (GameObject body)
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(special, body, 0.33f);
                }
            };
            // Uses TryPlayRandomSound rather than the server-side unique variant that the other
            // lines use.
            eventSub.SkinAppliedLobby += delegate (GameObject body)
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomSound(skinAppliedLobby, body, 1f);
                }
            };
        }
        /// <summary>
        /// In the lobby the light is searched for directly under body, and if the body or the child
        /// is missing nothing happens. The path ends in Point Light (1), not the Point Light used
        /// during a run.
        /// </summary>
        private static void HideLightsLobby(GameObject body)
        {
            if (body)
            {
                Transform lightTransform = body.transform.Find("MercArmature/ROOT/base/stomach/chest/Point Light (1)");
                if (lightTransform)
                {
                    lightTransform.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// During a run the light lives on the model object that SkinEvents.GetModelFromEventBody
        /// returns for the body, so the search starts there; a missing model or light leaves
        /// everything unchanged.
        /// </summary>
        private static void HideLightsRun(GameObject body)
        {
            if (body)
            {
                GameObject modelObject = SkinEvents.GetModelFromEventBody(body);
                if (modelObject)
                {
                    Transform lightTransform = modelObject.transform.Find("MercArmature/ROOT/base/stomach/chest/Point Light");
                    if (lightTransform)
                    {
                        lightTransform.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// True only for a live CharacterBody that is not out of combat; a missing or destroyed
        /// body gives false, which keeps the combat idle set off.
        /// </summary>
        private static bool InCombat(ExpressionController expressionController)
        {
            CharacterBody characterBody = expressionController.characterBody;
            return characterBody && !characterBody.outOfCombat;
        }
        /// <summary>
        /// The null-conditional on healthComponent turns the comparison into a nullable one, so a
        /// missing health component gives false instead of throwing. The threshold is inclusive: at
        /// exactly 0.25 this is true, while ExpressionOnHit needs more than 0.25, so a hit at that
        /// fraction shows no hit face and the low-health set stays.
        /// </summary>
        private static bool LowHealth(ExpressionController expressionController)
        {
            CharacterBody characterBody = expressionController.characterBody;
            return characterBody && characterBody.healthComponent?.combinedHealthFraction <= 0.25f;
        }
        /// <summary>
        /// Plays a brief hit face only while the victim's combined health fraction stays above
        /// 0.25. For example, 0.4 plays it, while 0.2 leaves the low-health idle expression in
        /// place. Each shape takes 0.2 to come in, holds 0.2 and fades over 0.2.
        /// </summary>
        private static void ExpressionOnHit(GameObject body, DamageReport damageReport)
        {
            if (damageReport.victim && damageReport.victim.combinedHealthFraction > 0.25f)
            {
                if (body.TryGetComponent(out ExpressionController expressionController))
                {
                    expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "EyesHighBlink", 0, animationTime: 0.2f, hold: 0.2f, fadeOut: 0.2f, blinkIn: true));
                    expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "BrowsSoft", 1, animationTime: 0.2f, hold: 0.2f, fadeOut: 0.2f));
                    expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "MouthHurt", 2, animationTime: 0.2f, hold: 0.2f, fadeOut: 0.2f));
                }
            }
        }
        /// <summary>
        /// Four shapes, one for each index from 0 to 3, each holding 0.8 between a 0.2 fade-in and
        /// a 0.2 fade-out; only the eye shape uses blinkIn.
        /// </summary>
        private static void ExpressionOnShrineFailure(GameObject body)
        {
            if (body.TryGetComponent(out ExpressionController expressionController))
            {
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "EyesDisbelief", 0, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f, blinkIn: true));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "BrowsLow", 1, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "MouthBlech", 2, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "EarsOwl", 3, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f));
            }
        }
        /// <summary>
        /// Shared by three events, so all of them show the same pleased face with the same 0.8
        /// hold.
        /// </summary>
        private static void ExpressionOnHoldoutOnLevelOnMithrix(GameObject body)
        {
            if (body.TryGetComponent(out ExpressionController expressionController))
            {
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "EyesHighBlink", 0, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f, blinkIn: true));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "BrowsSoft", 1, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "MouthOpenSmile", 2, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "EarsPerked", 3, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f));
            }
        }
        /// <summary>
        /// Sets eyes, mouth and ears but not index 1, so a brow shape already playing is left as it
        /// is, and the eyes here do not pass blinkIn. The itemIndex argument is not read, so every
        /// item gives the same face.
        /// </summary>
        private static void ExpressionOnItem(GameObject body, ItemIndex itemIndex)
        {
            if (body.TryGetComponent(out ExpressionController expressionController))
            {
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "EyesHighBlink", 0, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "MouthSmile", 2, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "EarsPerked", 3, animationTime: 0.2f, hold: 0.8f, fadeOut: 0.2f));
            }
        }
        /// <summary>
        /// The infinite hold keeps the death face on instead of ending after a timed hold. These
        /// calls pass 2 as the fourth argument, while the ears pass -1 and use a 0.3 animation
        /// time.
        /// </summary>
        private static void ExpressionOnDeath(GameObject body)
        {
            if (body.TryGetComponent(out ExpressionController expressionController))
            {
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "EyesHighBlink", 0, 2, animationTime: 0.2f, hold: float.PositiveInfinity, fadeOut: 0.2f, blinkIn: true));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "BrowsSoft", 1, 2, animationTime: 0.2f, hold: float.PositiveInfinity, fadeOut: 0.2f));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "MouthOpen", 2, 2, animationTime: 0.2f, hold: float.PositiveInfinity, fadeOut: 0.2f));
                expressionController.TryPlayAnimation(new BlendShapeAnimation("MercMesh", "EarsSad", 3, -1, hold: float.PositiveInfinity, animationTime: 0.3f, fadeOut: 0.2f));
            }
        }
        /// <summary>
        /// Each call adds Options.OnLoadFinished to RoR2Application.onLoadFinished again, so
        /// calling it twice subscribes twice. The VoiceArray fields below already exist when this
        /// runs, because static field initializers run before any static method of the class.
        /// Damage and special share one group, death uses 5 for both delays, and mithrixDefeat
        /// spans 0 to 60.
        /// </summary>
        public static void CreateVoiceGroups()
        {
            RoR2Application.onLoadFinished += Options.OnLoadFinished;
            voiceGroups = new VoiceGroup[]
            {
                new VoiceGroup(new[] {death}, optionalMinimumDelay: 5, optionalMaximumDelay: 5),
                new VoiceGroup(new[] {damage, special}, optionalMinimumDelay: 0.5f, optionalMaximumDelay: 8),
                new VoiceGroup(new[] {utility}, optionalMinimumDelay: -1, optionalMaximumDelay: -1),
                new VoiceGroup(new[] {skinAppliedLobby}, optionalMinimumDelay: -1, optionalMaximumDelay: -1),
                new VoiceGroup(new[] {mithrixDefeat}, optionalMinimumDelay: 0, optionalMaximumDelay: 60)
            };
        }
        #region VoiceArrays
        /// <summary>
        /// Each VoiceInfo pairs a Wwise event name with a float. Damage and special hold two
        /// entries each, so a random pick has a choice, and the rest hold one.
        /// </summary>
        public static VoiceArray damage = new VoiceArray(new[]
        {
            new VoiceInfo("Play_TamamoCross_Damage_1", 1.1f),
            new VoiceInfo("Play_TamamoCross_Damage_2", 2.6f)
        });
        public static VoiceArray death = new VoiceArray(new[]
        {
            new VoiceInfo("Play_TamamoCross_Death_1", 2.1f)
        });
        public static VoiceArray mithrixDefeat = new VoiceArray(new[]
        {
            new VoiceInfo("Play_TamamoCross_MithrixDefeat_1", 4.4f)
        });
        public static VoiceArray utility = new VoiceArray(new[]
        {
            new VoiceInfo("Play_TamamoCross_Utility_1", 1.3f)
        });
        public static VoiceArray special = new VoiceArray(new[]
        {
            new VoiceInfo("Play_TamamoCross_Special_1", 1.3f),
            new VoiceInfo("Play_TamamoCross_Special_2", 1.7f)
        });

        /// <summary>
        /// Played by the SkinAppliedLobby handler in Init and placed alone in its own group in
        /// CreateVoiceGroups.
        /// </summary>
        public static VoiceArray skinAppliedLobby = new VoiceArray(new[]
        {
            new VoiceInfo("Play_TamamoCross_SkinAppliedLobby_1", 1.1f)
        });
        #endregion
    }
}
