// The host's part of the game: builds the scenes and assets the engine would load from the
// project, as lines of "path:Component,Component", and registers them with the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Host
{
	/// <summary>
	/// Maps a type's simple name to the type, over the game's assembly and then the engine's. A
	/// later type with the same simple name overwrites an earlier one.
	/// </summary>
	static Dictionary<string, Type> types;
	/// <summary>
	/// Holds the objects of the latest Make call only. Every Make replaces this map, including the
	/// Make inside Model or a Prefab builder. After one, Get and Message no longer see paths from
	/// an earlier spec.
	/// </summary>
	static Dictionary<string, GameObject> made;
	// The game's tables, for the names of the pieces the scenes and the art are made for.
	static Config config;

	// Creates the objects a spec names; a path's last part ending in '!' starts inactive.
	public static GameObject Make(string spec)
	{
		// The name table is filled on the first Make call and reused after that.
		if (types == null) {
			types = new Dictionary<string, Type>();
			foreach (Type t in typeof(Core).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()))
				types[t.Name] = t;
		}
		// A path repeated within one spec returns the same object, so a second line can add more
		// components to it.
		made = new Dictionary<string, GameObject>();
		GameObject first = null;
		// Lines are trimmed, so the indentation of verbatim specs is dropped and blank lines are
		// skipped.
		foreach (string raw in spec.Split('\n')) {
			string line = raw.Trim();
			if (line.Length == 0)
				continue;
			// The last ':' splits the path from the component list. For example,
			// "Dialog/BTN_OK:BoxCollider" gives the path "Dialog/BTN_OK" and the component
			// "BoxCollider". A line without ':' only creates the object, as
			// "TBoxCamera/tbox_panel" does.
			int c = line.LastIndexOf(':');
			GameObject go = Node(c < 0 ? line : line.Substring(0, c));
			// The result is the first line's own object, not its root. In BuildSceneList, for
			// example, that is the Camera under "ScenList UI Root (2D)".
			first = first ?? go;
			// Each component is added through the generic AddComponent<T>() found by reflection. A
			// name missing from the type table throws KeyNotFoundException.
			if (c >= 0)
				foreach (string name in line.Substring(c + 1).Split(',', StringSplitOptions.RemoveEmptyEntries))
					typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(types[name.Trim()]).Invoke(go, null);
		}
		// This is null when the spec has no non-blank line.
		return first;
	}

	/// <summary>
	/// Parents are made first by recursion. Since the recursion passes the key with '!' removed,
	/// only the line's last part can start inactive.
	/// </summary>
	static GameObject Node(string path)
	{
		string key = path.Replace("!", "");
		// An object made earlier in the same spec is returned as it is, so a '!' on its later line
		// has no effect.
		if (made.TryGetValue(key, out GameObject found))
			return found;
		// For "Dialog/MSBLabel", slash is 6, so the object is named "MSBLabel" and its parent
		// comes from Node("Dialog").
		int slash = key.LastIndexOf('/');
		GameObject go = new GameObject(key.Substring(slash + 1));
		if (slash >= 0)
			go.transform.parent = Node(key.Substring(0, slash)).transform;
		if (path.EndsWith("!"))
			go.SetActive(false);
		return made[key] = go;
	}

	// The object a spec made under that path.
	public static GameObject Get(string path)
	{
		// This throws KeyNotFoundException for a path the latest Make did not create.
		return made[path];
	}

	public static T Get<T>(string path) where T : Component
	{
		return made[path].GetComponent<T>();
	}

	/// <summary>
	/// Both path and target must be in the latest Make's map. The object at path must carry a
	/// UIButtonMessage, and a null target leaves the message without one.
	/// </summary>
	public static void Message(string path, string function, string target = null)
	{
		UIButtonMessage m = Get<UIButtonMessage>(path);
		m.functionName = function;
		m.target = target == null ? null : made[target];
	}

	/// <summary>
	/// Model runs its own Make, so calling it resets the map of made objects.
	/// </summary>
	static GameObject Model(string name)
	{
		GameObject go = Make(name + ":Rigidbody,MeshCollider,MeshRenderer");
		go.GetComponent<MeshRenderer>().material = new Material();
		return go;
	}

	static Transform Prefab(string spec)
	{
		return Engine.Prefab(() => Make(spec)).transform;
	}

	static void Asset(string path, Func<GameObject> build)
	{
		Engine.RegisterResource(path, Engine.Prefab(build));
	}

	// Blank placeholder art at the paths Core loads it from.
	static void RegisterArt()
	{
		// The coin asset is one parent with a model for every coin and special coin (coin1..coin7
		// in table order) as children. "coin13" has no Config entry, so it is added by name.
		Asset("Models/coin", () => {
			GameObject coins = new GameObject("coin");
			foreach (Config.SpriteData sd in config.getSpritesByType(Config.SpriteType.COIN | Config.SpriteType.SPECIAL_COIN))
				Model(sd.name).transform.parent = coins.transform;
			Model("coin13").transform.parent = coins.transform;
			return coins;
		});
		// Each foreach pass has its own sd, so every registered builder makes its own box or key.
		foreach (Config.SpriteData sd in config.getSpritesByType(Config.SpriteType.BOX))
			Asset("Models/tb_key/" + sd.name, () => Model(sd.name));
		foreach (Config.SpriteData sd in config.getSpritesByType(Config.SpriteType.PRIZE)) {
			Asset("Models/prize/" + sd.name + "/" + sd.name, () => Model(sd.name));
			// Each prize also gets one material and five textures, from "p_coffee1_map" to
			// "p_coffee5_map" for p_coffee.
			Engine.RegisterResource("Models/prize/" + sd.name + "/Materials/m_" + sd.name, new Material());
			for (int i = 1; i <= 5; i++)
				Engine.RegisterResource("Models/prize/" + sd.name + "/" + sd.name + i + "_map", new Texture());
		}
		// The stage folder comes from sd.scene. For example, cn_col3 has scene 1 and goes to
		// "Models/collection/china/cn_col3/cn_col3".
		foreach (Config.SpriteData sd in config.getSpritesByType(Config.SpriteType.COLLECTION))
			Asset("Models/collection/" + Const.LEVEL_NAMES[sd.scene] + "/" + sd.name + "/" + sd.name, () => Model(sd.name));
		for (int i = 1; i <= Const.LEVEL_COUNT; i++)
			Asset("Models/combo/combo" + i + "/combo" + i, () => Model("combo" + i));
	}

	static void RegisterDialogs()
	{
		Asset("UI/Dialog", () => Make(@"
			Dialog:UIPanel
			Dialog/MSBLabel:UILabel
			Dialog/BTN_OK:BoxCollider"));
		Asset("UI/ConfirmDialog", () => Make(@"
			ConfirmDialog:UIPanel
			ConfirmDialog/MSBLabel:UILabel
			ConfirmDialog/BTN_YES:BoxCollider
			ConfirmDialog/BTN_NO:BoxCollider"));
	}

	static void BuildLoading()
	{
		Make(@"
			Loading:Loading
			Loading/Camera:Camera");
	}

	/// <summary>
	/// The new list and the three buttons of the older SceneList are built by one Make call. That
	/// keeps every path in the map for the wiring below.
	/// </summary>
	static void BuildSceneList()
	{
		string root = "ScenList UI Root (2D)/panel";
		string items = root + "/list/items";
		string spec = root + ":UIPanel\n" + root + "/list:UIPanel,UIDraggablePanel,SceneListDrag,AudioSource\n"
			+ root + "/collection_button:BoxCollider,UIButtonMessage\n" + root + "/collection_button/label:UILabel\n"
			+ root + "/unlock_button:BoxCollider,UIButtonMessage\n" + root + "/unlock_button/label:UILabel\n"
			+ root + "/title:UISprite\n" + root + "/map:UISprite\n";
		// This gives four stages plus "coming_soon", so five items and the dots dot0..dot4.
		string[] names = Const.LEVEL_NAMES.Take(Const.LEVEL_COUNT).Append("coming_soon").ToArray();
		for (int i = 0; i < names.Length; i++) {
			string item = items + "/" + names[i];
			spec += root + "/dot" + i + ":UISprite\n" + item + ":BoxCollider,UIButton,UIButtonMessage\n"
				+ item + "/locked:Animation\n" + item + "/locked/lockrope:Animation\n" + item + "/mark:UISprite\n" + item + "/mark/label:UILabel\n";
		}
		string old = "ScenList UI Root (2D)/SceneList";
		spec += old + ":SceneList\n" + old + "/Lasvegas:BoxCollider,UIButtonMessage\n" + old + "/China:BoxCollider,UIButtonMessage\n" + old + "/Egypt:BoxCollider,UIButtonMessage\n";
		// The camera line goes first, so it is the object Make returns.
		Make("ScenList UI Root (2D)/Camera:Camera\n" + spec);
		foreach (string stage in new[] { "Lasvegas", "China", "Egypt" })
			Message(old + "/" + stage, "OnLevelClicked" + stage, old);
		// The chained assignment gives one new clip to both the AudioSource and unlock_audio.
		Get<SceneListDrag>(root + "/list").unlock_audio = Get<AudioSource>(root + "/list").clip = new AudioClip();
		// Only four handlers exist. The fifth item ("coming_soon", i = 4) gets an empty function
		// name.
		string[] clicks = { "OnLevelClickedLasvegas", "OnLevelClickedChina", "OnLevelClickedEgypt", "OnLevelClickedJapan" };
		for (int i = 0; i < names.Length; i++) {
			// Items are 630 apart on x: 0, 630, 1260, 1890 and 2520.
			Get(items + "/" + names[i]).transform.localPosition = new Vector3(630 * i, 0, 0);
			Message(items + "/" + names[i], i < clicks.Length ? clicks[i] : "", root + "/list");
		}
		Message(root + "/collection_button", "OnCollection", root + "/list");
		Message(root + "/unlock_button", "OnUnlock", root + "/list");
	}

	// Registers every scene and asset; the game then starts with the "loading" scene.
	public static void Register()
	{
		// config is loaded before any registration because RegisterArt and the scene builders read
		// these tables.
		config = new Config();
		config.load();
		RegisterArt();
		RegisterDialogs();
		Engine.RegisterScene("loading", BuildLoading);
		Engine.RegisterScene("scenelist", BuildSceneList);
		RegisterStore();
		RegisterStages();
		RegisterCollection();
		RegisterScreens();
		RegisterServer();
	}

	// Each part of the game registers its scenes, prefabs and outside stand-ins in its own file.
	static partial void RegisterStore();
	static partial void RegisterStages();
	static partial void RegisterCollection();
	static partial void RegisterScreens();
	static partial void RegisterServer();
}
