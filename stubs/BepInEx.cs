/*
 * Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class with its
 * logger and config file, the log source (one line a message on standard output) and config
 * entries (kept in memory; setting a value raises SettingChanged).
 */
using System;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public string GUID { get; }
		public string Name { get; }
		public string Version { get; }

		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
			this.Version = Version;
		}
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected ManualLogSource Logger { get; }
		public ConfigFile Config { get; } = new ConfigFile();

		protected BaseUnityPlugin()
		{
			Logger = new ManualLogSource(((BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))).Name);
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string sourceName;

		public ManualLogSource(string sourceName) => this.sourceName = sourceName;

		public void LogInfo(object data) => Log("Info", data);

		public void LogWarning(object data) => Log("Warning", data);

		public void LogError(object data) => Log("Error", data);

		private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
	}
}

namespace BepInEx.Configuration
{
	public class ConfigFile
	{
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new ConfigEntry<T>(defaultValue);
	}

	public class ConfigEntry<T>
	{
		private T value;

		public event EventHandler SettingChanged;

		public ConfigEntry(T defaultValue) => value = defaultValue;

		public T Value
		{
			get => value;
			set
			{
				this.value = value;
				SettingChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
