// Part of the stand-in for the Unity engine: the host's API, the frame loop, scenes and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 0.02f;

		class Pending
		{
			public Object target;
			public string name, method, arg;
			public double due;
			public bool additive;
			public AsyncOperation op;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static List<Component> buildList;
		internal static double now;
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, object> javaClasses = new Dictionary<string, object>();
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static readonly HashSet<string> buttons = new HashSet<string>(), guiPresses = new HashSet<string>();
		internal static Vector3 mouse;
		internal static int screenWidth = 640, screenHeight = 1136;
		internal static Application.LogCallback logCallback;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<Pending> destroys = new List<Pending>(), invokes = new List<Pending>();
		static readonly List<Pending> loads = new List<Pending>(), messages = new List<Pending>();
		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static bool inLogCallback;

		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static bool QuitRequested { get; internal set; }
		public static int Vibrations;
		public static readonly List<string> Logs = new List<string>();
		public static bool EchoLogs;
		public static readonly List<string> GuiLabels = new List<string>();
		public static string LoadedLevel { get; private set; }

		public static IEnumerable<GameObject> SceneObjects { get { return objects.Where(g => !g.destroyed).ToList(); } }

		public static void Reset()
		{
			foreach (GameObject go in objects) {
				go.destroyed = true;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			objects.Clear();
			buildList = null;
			scenes.Clear();
			resources.Clear();
			javaClasses.Clear();
			destroys.Clear();
			invokes.Clear();
			loads.Clear();
			messages.Clear();
			ClearInput();
			mouse = Vector3.zero;
			Logs.Clear();
			GuiLabels.Clear();
			now = 0;
			QuitRequested = false;
			Platform = RuntimePlatform.WindowsPlayer;
			SetScreen(640, 1136);
			Vibrations = 0;
			logCallback = null;
			LoadedLevel = null;
			AudioListener.pause = false;
			AudioListener.volume = 1f;
		}

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		public static void RegisterResource(string path, Object asset) { resources[path] = asset; }

		public static void RegisterJavaClass(string className, object impl) { javaClasses[className] = impl; }

		// Builds a prefab: its tree is kept out of the scene and gets no messages.
		public static GameObject Prefab(Func<GameObject> build)
		{
			List<Component> outer = buildList;
			buildList = new List<Component>();
			GameObject go;
			try {
				go = build();
			} finally {
				buildList = outer;
			}
			foreach (GameObject g in Tree(go))
				g.isAsset = true;
			objects.RemoveAll(g => g.isAsset);
			return go;
		}

		public static void SetScreen(int width, int height)
		{
			screenWidth = width;
			screenHeight = height;
		}

		public static void PressKey(KeyCode key) { keys.Add(key); }

		public static void Tap(float x, float y)
		{
			SetMouse(x, y);
			buttons.Add("Fire1");
		}

		public static void SetMouse(float x, float y) { mouse = new Vector3(x, y, 0); }

		public static void PressGui(string label) { guiPresses.Add(label); }

		public static void UnitySendMessage(string objectName, string method, string arg)
		{
			messages.Add(new Pending { name = objectName, method = method, arg = arg });
		}

		public static void LoadScene(string name)
		{
			Application.LoadLevel(name);
			Step();
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
			for (int i = 0; i < frames; i++)
				Step();
		}

		public static bool RunUntil(Func<bool> done, float maxSeconds = 10f)
		{
			double end = now + maxSeconds;
			while (!done()) {
				if (now >= end - 1e-4)
					return false;
				Step();
				Thread.Sleep(1);
			}
			return true;
		}

		// One frame: messages from outside, Start, FixedUpdate, Update, Invoke, LateUpdate, OnGUI, then the end of frame.
		public static void Step()
		{
			Pending[] sent = messages.ToArray();
			messages.Clear();
			foreach (Pending m in sent)
				GameObject.Find(m.name)?.SendMessage(m.method, m.arg);
			now += FrameTime;
			GuiLabels.Clear();
			List<Behaviour> all = StartNew();
			RunAll(all, "FixedUpdate");
			RunAll(all, "Update");
			foreach (Pending p in invokes.Where(i => i.due <= now + 1e-4).OrderBy(i => i.due).ToList())
				if (invokes.Remove(p) && !p.target.destroyed)
					Call(p.target, p.name);
			RunAll(all, "LateUpdate");
			RunAll(all, "OnGUI");
			foreach (Pending d in destroys.ToArray())
				if (d.due <= now + 1e-4 && destroys.Remove(d))
					DestroyNow(d.target);
			Pending[] pendingLoads = loads.ToArray();
			loads.Clear();
			foreach (Pending l in pendingLoads)
				LoadNow(l);
			ClearInput();
		}

		// Start for every live behaviour that has not had it, as before a frame's input; returns all behaviours.
		public static List<Behaviour> StartNew()
		{
			List<Behaviour> all = new List<Behaviour>();
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components)
					if (c is Behaviour b)
						all.Add(b);
			foreach (Behaviour b in all)
				if (!b.started && Live(b)) {
					b.started = true;
					Call(b, "Start");
				}
			return all;
		}

		static void ClearInput()
		{
			keys.Clear();
			buttons.Clear();
			guiPresses.Clear();
		}

		static bool Live(Behaviour b) { return !b.destroyed && b.enabled && !b.go.isAsset && b.go.activeInHierarchy; }

		static void RunAll(List<Behaviour> all, string message)
		{
			foreach (Behaviour b in all)
				if (b.started && Live(b))
					Call(b, message);
		}

		internal static void QueueLoad(string name, bool additive, AsyncOperation op)
		{
			loads.Add(new Pending { name = name, additive = additive, op = op });
		}

		static void LoadNow(Pending load)
		{
			Action build;
			if (!scenes.TryGetValue(load.name, out build)) {
				Debug.LogError("Level '" + load.name + "' couldn't be loaded: it is not registered");
				return;
			}
			if (!load.additive) {
				foreach (GameObject go in objects.ToArray())
					if (!go.destroyed && (object)go.tr.parentT == null && !go.kept)
						DestroyNow(go);
				LoadedLevel = load.name;
			}
			Build(build);
			if (load.op != null)
				load.op.isDone = true;
		}

		// Runs a scene builder; Awake comes after the whole scene exists.
		static void Build(Action build)
		{
			List<Component> outer = buildList;
			List<Component> made = buildList = new List<Component>();
			try {
				build();
			} catch (Exception e) {
				LogException(e);
			} finally {
				buildList = outer;
			}
			if (outer != null)
				outer.AddRange(made);
			else
				AwakeAll(made.Select(c => c.go).Distinct().ToList(), made);
		}

		internal static void Created(Component c)
		{
			if (buildList != null)
				buildList.Add(c);
			else if (!c.go.isAsset && c.go.activeInHierarchy && !c.go.destroyed)
				Awake(c);
		}

		internal static void AwakeAll(List<GameObject> tree, List<Component> only = null)
		{
			foreach (Component c in only ?? tree.SelectMany(g => g.components).ToList())
				if (!c.awoken && !c.destroyed && !c.go.isAsset && c.go.activeInHierarchy)
					Awake(c);
		}

		static void Awake(Component c)
		{
			c.awoken = true;
			Call(c, "Awake");
		}

		internal static List<GameObject> Tree(GameObject root)
		{
			List<GameObject> list = new List<GameObject> { root };
			for (int i = 0; i < list.Count; i++)
				foreach (Transform t in list[i].tr.children)
					list.Add(t.go);
			return list;
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay)
		{
			invokes.Add(new Pending { target = target, name = method, due = now + delay });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(p => ReferenceEquals(p.target, target) && p.name == method);
		}

		internal static void DestroyLater(Object obj, float delay)
		{
			if ((object)obj != null)
				destroys.Add(new Pending { target = obj, due = now + delay });
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed)
				return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if ((object)go != null) {
				List<GameObject> tree = Tree(go);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && !c.destroyed && !g.isAsset)
							Call(c, "OnDestroy");
				if ((object)go.tr.parentT != null)
					go.tr.parentT.children.Remove(go.tr);
				foreach (GameObject g in tree) {
					g.destroyed = true;
					foreach (Component c in g.components)
						c.destroyed = true;
				}
				objects.RemoveAll(g => g.destroyed);
			} else if ((object)comp != null) {
				// Destroying a Transform returns here with no message, while Unity refuses it and
				// logs an error.
				if (comp is Transform)
					return;
				if (comp is MonoBehaviour && !comp.go.isAsset)
					Call(comp, "OnDestroy");
				comp.destroyed = true;
				comp.go.components.Remove(comp);
			} else {
				obj.destroyed = true;
			}
		}

		// Copies a whole tree, field by field, pointing references inside the tree to their copies.
		internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.go;
			if ((object)source == null) {
				Object copy = original.Clone();
				copy.destroyed = false;
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(source, map);
			foreach (object o in map.Values.ToList())
				if (o is Component c)
					Remap(c, map);
			root.tr.parentT = null;
			root.tr.localPosition = place ? position : source.tr.position;
			root.tr.localRotation = place ? rotation : source.tr.rotation;
			root.name = source.name + "(Clone)";
			List<GameObject> tree = Tree(root);
			objects.AddRange(tree);
			List<Component> made = tree.SelectMany(g => g.components).ToList();
			if (buildList != null)
				buildList.AddRange(made);
			else
				AwakeAll(tree, made);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject g = (GameObject)source.Clone();
			g.destroyed = g.isAsset = g.kept = false;
			g.components = new List<Component>();
			map[source] = g;
			foreach (Component c in source.components) {
				// MemberwiseClone copies every field, private and non-serialized ones included,
				// and Remap only redirects Object references, so other reference fields (a
				// dictionary, a plain class instance) stay shared with the original; Unity's
				// Instantiate copies through serialization, which deep-copies serializable classes
				// and leaves non-serialized fields at their defaults.
				Component k = (Component)c.Clone();
				k.go = g;
				k.awoken = k.started = k.destroyed = false;
				g.components.Add(k);
				map[c] = k;
			}
			g.tr = (Transform)map[source.tr];
			g.tr.children = new List<Transform>();
			foreach (Transform child in source.tr.children) {
				GameObject copy = CloneTree(child.go, map);
				copy.tr.parentT = g.tr;
				g.tr.children.Add(copy.tr);
			}
			return g;
		}

		static void Remap(Component c, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(c.GetType())) {
				object value = f.GetValue(c), found;
				if (value is Object o) {
					if (map.TryGetValue(o, out found))
						f.SetValue(c, found);
				} else if (value is Array a && a.Rank == 1) {
					Array copy = (Array)a.Clone();
					for (int i = 0; i < copy.Length; i++)
						if (copy.GetValue(i) is Object e && map.TryGetValue(e, out found))
							copy.SetValue(found, i);
					f.SetValue(c, copy);
				} else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
					IList copy = (IList)Activator.CreateInstance(value.GetType(), value);
					for (int i = 0; i < copy.Count; i++)
						if (copy[i] is Object e && map.TryGetValue(e, out found))
							copy[i] = found;
					f.SetValue(c, copy);
				}
			}
		}

		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] found;
			if (!fieldCache.TryGetValue(type, out found)) {
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null; t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.FieldType.IsValueType && f.FieldType != typeof(string))
							list.Add(f);
				fieldCache[type] = found = list.ToArray();
			}
			return found;
		}

		internal static void SendMessage(GameObject go, string method, bool hasArg, object arg)
		{
			// Unity's SendMessage by default requires a receiver and logs an error when no
			// component has the method; here the result of Call is ignored, so an unanswered
			// message passes silently.
			if (go.destroyed || go.isAsset || !go.activeInHierarchy)
				return;
			foreach (Component c in go.components.ToArray())
				if (!c.destroyed)
					Call(c, method, hasArg, arg);
		}

		// Calls a method by name whatever its visibility: with the argument if it takes one, else without.
		internal static bool Call(object target, string name, bool hasArg = false, object arg = null)
		{
			MethodInfo none = null, one = null;
			object converted = null;
			foreach (MethodInfo m in Methods(target.GetType(), name)) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
					none = none ?? m;
				else if (hasArg && one == null && Convert(arg, ps[0].ParameterType, out converted))
					one = m;
			}
			MethodInfo chosen = one ?? none;
			if (chosen == null)
				return false;
			try {
				chosen.Invoke(target, chosen == one ? new object[] { converted } : null);
			} catch (TargetInvocationException e) {
				LogException(e.InnerException ?? e);
			}
			return true;
		}

		static MethodInfo[] Methods(Type type, string name)
		{
			MethodInfo[] found;
			if (!methodCache.TryGetValue((type, name), out found)) {
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
							list.Add(m);
				methodCache[(type, name)] = found = list.ToArray();
			}
			return found;
		}

		internal static bool Convert(object value, Type type, out object result)
		{
			result = value;
			if (value == null)
				return !type.IsValueType;
			if (type.IsInstanceOfType(value))
				return true;
			try {
				result = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				return true;
			} catch (Exception) {
				return false;
			}
		}

		internal static void LogException(Exception e)
		{
			Log(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");
		}

		internal static void Log(LogType type, string message, string stackTrace)
		{
			string kind = type == LogType.Log ? "Log" : type == LogType.Warning ? "Warning" : "Error";
			Logs.Add(kind + ": " + message);
			if (EchoLogs)
				Console.Error.WriteLine(kind + ": " + message + (type == LogType.Exception ? Environment.NewLine + stackTrace : ""));
			if (logCallback == null || inLogCallback)
				return;
			inLogCallback = true;
			try {
				logCallback(message, stackTrace, type);
			} catch (Exception) {
			} finally {
				inLogCallback = false;
			}
		}
	}
}
