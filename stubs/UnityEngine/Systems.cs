// Part of the stand-in for the Unity engine: time, input, screen, application, logging, resources, GUI and enums.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public enum Space { World = 0, Self = 1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;

		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	public static class Time
	{
		public static float time { get { return (float)Engine.now; } }
		public static float deltaTime { get { return Engine.FrameTime; } }
		/// <summary>
		/// fixedDeltaTime gives the frame time and realtimeSinceStartup the same clock as time,
		/// unlike Unity, where the fixed step is its own setting and real time is not affected by
		/// time scale.
		/// </summary>
		public static float fixedDeltaTime { get { return Engine.FrameTime; } }
		public static float realtimeSinceStartup { get { return (float)Engine.now; } }
	}

	public static class Input
	{
		public static Vector3 mousePosition { get { return Engine.mouse; } }

		public static bool GetKeyDown(KeyCode key) { return Engine.keys.Contains(key); }

		public static bool GetButtonDown(string buttonName) { return Engine.buttons.Contains(buttonName); }
	}

	public static class Screen
	{
		public static int width { get { return Engine.screenWidth; } }
		public static int height { get { return Engine.screenHeight; } }
	}

	public class AsyncOperation
	{
		public bool isDone { get; internal set; }
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static RuntimePlatform platform { get { return Engine.Platform; } }
		public static string loadedLevelName { get { return Engine.LoadedLevel; } }

		// GAME_DATA_PATH if set, else a folder under the user's local data; created if missing.
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path)) {
					string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					path = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "unity-game");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void LoadLevel(string name) { Engine.QueueLoad(name, false, null); }

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.QueueLoad(levelName, false, op);
			return op;
		}

		public static void LoadLevelAdditive(string name) { Engine.QueueLoad(name, true, null); }

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.QueueLoad(levelName, true, op);
			return op;
		}

		public static void Quit()
		{
			foreach (GameObject go in Engine.SceneObjects)
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed)
						Engine.Call(c, "OnApplicationQuit");
			Engine.QuitRequested = true;
		}

		public static void RegisterLogCallback(LogCallback handler) { Engine.logCallback = handler; }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Log(LogType.Log, message + "", ""); }

		public static void LogWarning(object message) { Engine.Log(LogType.Warning, message + "", ""); }

		public static void LogError(object message) { Engine.Log(LogType.Error, message + "", new StackTrace(1, false).ToString()); }
	}

	public static class Resources
	{
		// What the host registered under the path; a GameObject gives its component when T is one.
		public static T Load<T>(string path) where T : Object
		{
			Object found;
			if (!Engine.resources.TryGetValue(path, out found))
				return null;
			if (found is T asset)
				return asset;
			if (found is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)))
				return go.GetComponent(typeof(T)) as T;
			return null;
		}
	}

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "2D", "Table", "TBOX" };

		public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(names, layerName); }
	}

	public class GUIStyle
	{
		public int fontSize;
	}

	public class GUISkin
	{
		public GUIStyle label = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin { get; } = new GUISkin();

		/// <summary>
		/// Nothing is drawn here, unlike Unity: Button is true when the engine holds a press for
		/// that exact caption, and Label only records its text.
		/// </summary>
		public static bool Button(Rect position, string text) { return Engine.guiPresses.Contains(text); }

		public static void Label(Rect position, string text) { Engine.GuiLabels.Add(text); }
	}

	public static class AudioListener
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}

	public static class Handheld
	{
		/// <summary>
		/// Counts the call instead of vibrating a device as Unity does.
		/// </summary>
		public static void Vibrate() { Engine.Vibrations++; }
	}
}
