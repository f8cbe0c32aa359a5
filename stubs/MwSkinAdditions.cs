/*
 * Stand-in for MwSkinAdditions, the library that gives a skin its own events, bone reshaping,
 * facial expressions and voice lines: a small working replacement. An EventSub listens to the
 * game's events and passes on only those of bodies that wear its skin; the expression and voice
 * controllers keep their state in plain fields, and the host calls ExpressionController.Update
 * as the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;

namespace MwSkinAdditions
{
	public class VoiceInfo
	{
		public string eventName;
		/// <summary>
		/// Seconds the line sounds.
		/// </summary>
		public float length;

		public VoiceInfo(string eventName, float length)
		{
			this.eventName = eventName;
			this.length = length;
		}
	}

	public class VoiceArray
	{
		public VoiceInfo[] voices;

		public VoiceArray(VoiceInfo[] voices) => this.voices = voices;
	}

	/// <summary>
	/// Arrays that share one cooldown: after a line of any of them, the group waits the line's length
	/// plus a random delay between the minimum and the maximum (no delay when they are -1).
	/// </summary>
	public class VoiceGroup
	{
		public VoiceArray[] voiceArrays;
		public float minimumDelay, maximumDelay;
		/// <summary>
		/// The Time.time from which the group may play again.
		/// </summary>
		public float readyTime;

		public VoiceGroup(VoiceArray[] voiceArrays, float optionalMinimumDelay = -1, float optionalMaximumDelay = -1)
		{
			this.voiceArrays = voiceArrays;
			minimumDelay = optionalMinimumDelay;
			maximumDelay = optionalMaximumDelay;
		}
	}

	public class BoneTransformation
	{
		public string bonePath, parentPath;
		public Vector3 scale, offset;

		public BoneTransformation(string bonePath, Vector3 scale, Vector3 offset, string parentPath)
		{
			this.bonePath = bonePath;
			this.scale = scale;
			this.offset = offset;
			this.parentPath = parentPath;
		}
	}

	/// <summary>
	/// One blend shape on one layer of the face; it comes in over animationTime, holds, then fades out.
	/// </summary>
	public class BlendShapeAnimation
	{
		public string rendererName, blendShapeName;
		public int layer, priority;
		public float animationTime, hold, fadeOut;
		public bool blinkIn;

		public BlendShapeAnimation(string rendererName, string blendShapeName, int layer, int priority = 0, float animationTime = 0, float hold = 0, float fadeOut = 0, bool blinkIn = false)
		{
			this.rendererName = rendererName;
			this.blendShapeName = blendShapeName;
			this.layer = layer;
			this.priority = priority;
			this.animationTime = animationTime;
			this.hold = hold;
			this.fadeOut = fadeOut;
			this.blinkIn = blinkIn;
		}
	}

	public class BlinkBlendShapeAnimation : BlendShapeAnimation
	{
		public BlinkBlendShapeAnimation(string rendererName, string blendShapeName, int layer, int priority, float animationTime, float hold, float fadeOut, bool blinkIn)
			: base(rendererName, blendShapeName, layer, priority, animationTime, hold, fadeOut, blinkIn) { }
	}

	/// <summary>
	/// A set of animations that plays while its condition holds.
	/// </summary>
	public class IdleAnimation
	{
		public BlendShapeAnimation[] animations;
		public Func<ExpressionController, bool> condition;
		public bool endWithCondition;

		public IdleAnimation(BlendShapeAnimation[] animations, Func<ExpressionController, bool> condition, bool endWithCondition)
		{
			this.animations = animations;
			this.condition = condition;
			this.endWithCondition = endWithCondition;
		}
	}

	public class EventSubOptions
	{
		public BoneTransformation[] boneTransformations = new BoneTransformation[0];
		public BlendShapeAnimation[] blinkAnimations = new BlendShapeAnimation[0];
		public VoiceGroup[] voiceGroups;
		public IdleAnimation[] conditionalIdleAnimations = new IdleAnimation[0];
		[Obsolete("Kept for older skins.")]
		public bool useAnimations;
	}

	public class EventSub
	{
		private readonly SkinDef skinDef;
		private readonly EventSubOptions options;

		public event Action<GameObject> SkinAppliedLobby, SkinAppliedRun, Death, ShrineFailure, LevelUp, MithrixDefeat, HoldoutZoneCharged, UseUtility, UseSpecial;
		public event Action<GameObject, DamageReport> TakeDamage;
		public event Action<GameObject, ItemIndex> GetItem;

		public EventSub(SkinDef skinDef, EventSubOptions options)
		{
			this.skinDef = skinDef;
			this.options = options;
		}

		public void Init()
		{
			GlobalEventManager.onSkinApplied += OnSkinApplied;
			GlobalEventManager.onServerDamageDealt += report =>
			{
				if (Wears(report.victimBody))
				{
					TakeDamage?.Invoke(report.victimBody.gameObject, report);
				}
			};
			GlobalEventManager.onCharacterDeathGlobal += report => Raise(Death, report.victimBody);
			GlobalEventManager.onCharacterLevelUp += body => Raise(LevelUp, body);
			GlobalEventManager.onShrineFailure += body => Raise(ShrineFailure, body);
			GlobalEventManager.onMithrixDefeated += body => Raise(MithrixDefeat, body);
			GlobalEventManager.onHoldoutZoneCharged += body => Raise(HoldoutZoneCharged, body);
			GlobalEventManager.onSkillUsed += (body, slot) => Raise(slot == SkillSlot.Utility ? UseUtility : slot == SkillSlot.Special ? UseSpecial : null, body);
			GlobalEventManager.onItemGiven += (body, itemIndex) =>
			{
				if (Wears(body))
				{
					GetItem?.Invoke(body.gameObject, itemIndex);
				}
			};
		}

		/// <summary>
		/// Whether the body's model currently wears this EventSub's skin.
		/// </summary>
		private bool Wears(CharacterBody body)
		{
			var model = body ? SkinEvents.GetModelFromEventBody(body.gameObject) : null;
			var skinController = model ? model.GetComponent<ModelSkinController>() : null;
			return skinController && skinController.skins[skinController.currentSkinIndex] == skinDef;
		}

		private void Raise(Action<GameObject> handlers, CharacterBody body)
		{
			if (handlers != null && Wears(body))
			{
				handlers(body.gameObject);
			}
		}

		/// <summary>
		/// Reshapes the model's bones, gives the body (or, in the lobby, the model) its controllers
		/// once, and raises the run or lobby event.
		/// </summary>
		private void OnSkinApplied(GameObject model, SkinDef skin)
		{
			if (skin != skinDef)
			{
				return;
			}
			foreach (var transformation in options.boneTransformations)
			{
				var bone = model.transform.Find(transformation.bonePath);
				if (!bone)
				{
					continue;
				}
				if (transformation.parentPath != null)
				{
					bone.SetParent(model.transform.Find(transformation.parentPath));
					bone.localPosition = transformation.offset;
				}
				else
				{
					bone.localPosition += transformation.offset;
				}
				bone.localScale = transformation.scale;
			}
			var characterBody = model.GetComponentInParent<CharacterBody>();
			var target = characterBody ? characterBody.gameObject : model;
#pragma warning disable CS0618
			if (options.useAnimations && !target.GetComponent<ExpressionController>())
#pragma warning restore CS0618
			{
				var expressionController = target.AddComponent<ExpressionController>();
				expressionController.characterBody = characterBody;
				expressionController.blinkAnimations = options.blinkAnimations;
				expressionController.idleAnimations = options.conditionalIdleAnimations;
			}
			if (options.voiceGroups != null && !target.GetComponent<VoiceController>())
			{
				target.AddComponent<VoiceController>().voiceGroups = options.voiceGroups;
			}
			(characterBody ? SkinAppliedRun : SkinAppliedLobby)?.Invoke(target);
		}
	}

	/// <summary>
	/// Plays face animations by layer: a layer takes a new animation unless one of higher priority
	/// plays there.
	/// </summary>
	public class ExpressionController : MonoBehaviour
	{
		private static readonly System.Random random = new System.Random();
		public CharacterBody characterBody;
		public BlendShapeAnimation[] blinkAnimations = new BlendShapeAnimation[0];
		public IdleAnimation[] idleAnimations = new IdleAnimation[0];
		/// <summary>
		/// What plays on each layer, with the Time.time it started.
		/// </summary>
		public readonly Dictionary<int, (BlendShapeAnimation animation, float startTime)> playing = new Dictionary<int, (BlendShapeAnimation, float)>();
		/// <summary>
		/// The Time.time from which the next blink plays.
		/// </summary>
		public float nextBlinkTime;

		public void TryPlayAnimation(BlendShapeAnimation animation)
		{
			if (!playing.TryGetValue(animation.layer, out var current) || current.animation.priority <= animation.priority)
			{
				playing[animation.layer] = (animation, Time.time);
			}
		}

		/// <summary>
		/// The frame: ends animations whose time is up, blinks when the next blink time is reached,
		/// then plays each idle set whose condition holds and ends those whose condition failed when
		/// they end with it.
		/// </summary>
		public void Update()
		{
			foreach (var ended in playing.Where(p => Time.time >= p.Value.startTime + p.Value.animation.animationTime + p.Value.animation.hold + p.Value.animation.fadeOut).ToList())
			{
				playing.Remove(ended.Key);
			}
			if (Time.time >= nextBlinkTime)
			{
				foreach (var animation in blinkAnimations)
				{
					TryPlayAnimation(animation);
				}
				nextBlinkTime = Time.time + 2f + (float)random.NextDouble() * 4f;
			}
			foreach (var idle in idleAnimations)
			{
				var holds = idle.condition(this);
				foreach (var animation in idle.animations)
				{
					var isPlaying = playing.TryGetValue(animation.layer, out var current) && current.animation == animation;
					if (holds && !isPlaying)
					{
						TryPlayAnimation(animation);
					}
					else if (!holds && isPlaying && idle.endWithCondition)
					{
						playing.Remove(animation.layer);
					}
				}
			}
		}
	}

	/// <summary>
	/// Plays voice lines through the sound engine, keeping the cooldowns of the skin's voice groups.
	/// </summary>
	public class VoiceController : MonoBehaviour
	{
		private static readonly System.Random random = new System.Random();
		public VoiceGroup[] voiceGroups = new VoiceGroup[0];
		/// <summary>
		/// The Time.time until which this controller's last line still sounds.
		/// </summary>
		public float soundingUntil;

		/// <summary>
		/// As TryPlayRandomSound, but only while no line of this controller still sounds.
		/// </summary>
		public void TryPlayRandomUniqueSoundServer(VoiceArray voiceArray, GameObject body, float chance)
		{
			if (Time.time >= soundingUntil)
			{
				TryPlayRandomSound(voiceArray, body, chance);
			}
		}

		/// <summary>
		/// Plays a random line of the array when the chance roll passes and the array's group is ready.
		/// </summary>
		public void TryPlayRandomSound(VoiceArray voiceArray, GameObject body, float chance)
		{
			if (random.NextDouble() < chance)
			{
				var voice = PlayRandomSoundServer(voiceArray, body, voiceGroups.FirstOrDefault(group => group.voiceArrays.Contains(voiceArray)));
				if (voice != null)
				{
					soundingUntil = Time.time + voice.length;
				}
			}
		}

		/// <summary>
		/// Plays a random line at once, unless a group is given and is still cooling down; the group's
		/// cooldown then starts. Returns the line played, or null.
		/// </summary>
		public static VoiceInfo PlayRandomSoundServer(VoiceArray voiceArray, GameObject body, VoiceGroup group)
		{
			if (group != null && Time.time < group.readyTime)
			{
				return null;
			}
			var voice = voiceArray.voices[random.Next(voiceArray.voices.Length)];
			AkSoundEngine.PostEvent(voice.eventName, body);
			if (group != null)
			{
				var delay = group.minimumDelay < 0 ? 0f : group.minimumDelay + (float)random.NextDouble() * (group.maximumDelay - group.minimumDelay);
				group.readyTime = Time.time + voice.length + delay;
			}
			return voice;
		}
	}

	public static class SkinEvents
	{
		/// <summary>
		/// The model GameObject of a body, found through its ModelLocator; null without one.
		/// </summary>
		public static GameObject GetModelFromEventBody(GameObject body)
		{
			var modelLocator = body.GetComponent<ModelLocator>();
			return modelLocator ? modelLocator.modelTransform.gameObject : null;
		}
	}
}
