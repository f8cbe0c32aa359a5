/*
 * Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering, UnityEngine.AddressableAssets):
 * a plain hierarchy of objects and components with only the members the plug-in, its libraries'
 * stand-ins and the example host call. There is no rendering, physics or frame loop: the host
 * advances Time.time and calls the frame methods itself. Asset bundles and Addressables hand out
 * one blank asset a name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private string objectName;
		internal bool destroyed;

		public virtual string name { get => objectName; set => objectName = value; }

		/// <summary>
		/// False for null and for a destroyed object, as in Unity.
		/// </summary>
		public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

		/// <summary>
		/// Copies the object, its components and its children under parent; the copy keeps the name.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Transform parent)
		{
			var copy = new GameObject(original.name);
			copy.SetActive(original.activeSelf);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localScale = original.transform.localScale;
			foreach (var component in original.components.Where(c => !(c is Transform)))
			{
				var clone = (Component)component.MemberwiseClone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			foreach (var child in original.transform.children.ToArray())
			{
				Instantiate(child.gameObject, copy.transform);
			}
			copy.transform.SetParent(parent);
			return copy;
		}

		public static void Destroy(Object obj)
		{
			obj.destroyed = true;
			if (obj is Component component)
			{
				component.gameObject.components.Remove(component);
			}
			else if (obj is GameObject gameObject)
			{
				gameObject.transform.SetParent(null);
			}
		}

		/// <summary>
		/// The same blank asset for every load of one path and type, named after the path's last
		/// part without its extension.
		/// </summary>
		internal static T CachedAsset<T>(Dictionary<(Type, string), Object> cache, string path) where T : Object
		{
			if (!cache.TryGetValue((typeof(T), path), out var asset))
			{
				cache[(typeof(T), path)] = asset = (T)Activator.CreateInstance(typeof(T), true);
				asset.name = Path.GetFileNameWithoutExtension(path.Split('/', '\\').Last());
			}
			return (T)asset;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
		}

		public void SetActive(bool value) => activeSelf = value;

		/// <summary>
		/// Adds the component and runs its Awake, as the engine does.
		/// </summary>
		public T AddComponent<T>() where T : Component
		{
			var component = (T)Activator.CreateInstance(typeof(T), true);
			component.gameObject = this;
			components.Add(component);
			typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			if (includeInactive || activeSelf)
			{
				found.AddRange(components.OfType<T>());
				foreach (var child in transform.children)
				{
					found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
				}
			}
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (var current = transform; current != null; current = current.parent)
			{
				if (current.gameObject.TryGetComponent(out T component))
				{
					return component;
				}
			}
			return default;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get; private set; }

		public void SetParent(Transform newParent)
		{
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}

		/// <summary>
		/// Follows a slash-separated path of child names; null when a step is missing.
		/// </summary>
		public Transform Find(string path)
		{
			var current = this;
			foreach (var part in path.Split('/'))
			{
				current = current?.children.FirstOrDefault(c => c.name == part);
			}
			return current;
		}
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour { }

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);

		public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

		public override string ToString() => FormattableString.Invariant($"({x:0.#####}, {y:0.#####}, {z:0.#####})");
	}

	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public struct Keyframe
	{
		public float time, value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;
		public WrapMode preWrapMode, postWrapMode;

		public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
	}

	public class Shader : Object { }

	public class Material : Object
	{
		public Shader shader;
	}

	public class Mesh : Object { }

	public class Sprite : Object { }

	public class Renderer : Component
	{
		public Material sharedMaterial;
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
	}

	public class Light : Behaviour { }

	public static class Time
	{
		/// <summary>
		/// Seconds since the game started; the host advances it.
		/// </summary>
		public static float time;
	}

	/// <summary>
	/// A bundle read from a placeholder: a text file with one asset name a line.
	/// </summary>
	public class AssetBundle : Object
	{
		private HashSet<string> assetNames;
		private readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

		public static AssetBundle LoadFromStream(Stream stream)
		{
			var names = new StreamReader(stream).ReadToEnd().Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0);
			return new AssetBundle { assetNames = new HashSet<string>(names) };
		}

		/// <summary>
		/// Null for a name the bundle does not list.
		/// </summary>
		public T LoadAsset<T>(string name) where T : Object => assetNames.Contains(name) ? CachedAsset<T>(loaded, name) : null;
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.AddressableAssets
{
	public class AssetReferenceT<TObject> where TObject : Object { }

	/// <summary>
	/// Hands out one blank asset a key and type, named after the key's file name.
	/// </summary>
	public static class Addressables
	{
		private static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

		public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object
		{
			return new AsyncOperationHandle<T>(Object.CachedAsset<T>(loaded, key));
		}
	}

	/// <summary>
	/// A load that has already finished.
	/// </summary>
	public struct AsyncOperationHandle<T>
	{
		private readonly T result;

		public AsyncOperationHandle(T result) => this.result = result;

		public T WaitForCompletion() => result;
	}
}
