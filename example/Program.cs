// The start: plays the engine's part for the game's scripts, then reads the player's typed commands.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
	// The newest active object of that name.
	public static GameObject Find(string name)
	{
		return Engine.SceneObjects.LastOrDefault(go => go.activeInHierarchy && go.name == name);
	}

	/// <summary>
	/// Only active objects are printed. A root object whose BoxCollider has x size 999999 is
	/// reported as a dialog.
	/// </summary>
	public static void Show()
	{
		foreach (GameObject go in Engine.SceneObjects.Where(go => go.activeInHierarchy)) {
			UILabel label = go.GetComponent<UILabel>();
			if (label != null && label.enabled)
				Console.WriteLine(go.name + ": " + label.text);
			BoxCollider box = go.GetComponent<BoxCollider>();
			if (go.transform.parent == null && box != null && box.size.x == 999999)
				Console.WriteLine("[dialog " + go.name + "]");
		}
	}

	// Runs one typed command; false once the game should end.
	public static bool Command(string line)
	{
		// The line splits only at its first space, so the whole rest is one argument. For example,
		// "drag list -300" gives the command "drag" and the argument "list -300".
		string[] w = line.Trim().Split(' ', 2);
		string arg = w.Length > 1 ? w[1] : "";
		Engine.StartNew();
		switch (w[0]) {
		case "click":
			GameObject go = Find(arg);
			if (go == null)
				Console.WriteLine("no active object " + arg);
			else
				go.SendMessage("OnClick");
			break;
		case "tap":
			string[] xy = arg.Split(' ');
			// This expects "tap x y". float.Parse throws on a missing or bad number.
			Engine.Tap(float.Parse(xy[0]), float.Parse(xy[1]));
			break;
		case "key":
			// Enum.Parse throws for a name that is not a KeyCode.
			Engine.PressKey(Enum.Parse<KeyCode>(arg));
			break;
		case "gui":
			Engine.PressGui(arg);
			break;
		case "drag":
			// The last space separates the panel name from the distance, so the name may contain
			// spaces. For "list -300", the panel is "list" and it moves -300 on x.
			int sp = arg.LastIndexOf(' ');
			UIDraggablePanel panel = Find(arg.Substring(0, sp))?.GetComponent<UIDraggablePanel>();
			if (panel == null)
				Console.WriteLine("no draggable panel " + arg.Substring(0, sp));
			else {
				// The panel is held pressed through one MoveRelative and one engine step, then
				// released.
				panel.Pressed = true;
				panel.MoveRelative(new Vector3(float.Parse(arg.Substring(sp + 1)), 0, 0));
				Engine.Step();
				panel.Pressed = false;
			}
			break;
		case "wait":
			Engine.Run(float.Parse(arg));
			break;
		case "show":
			Show();
			break;
		case "bingo":
			// The first active BingoTrigger is used. The on-table piece nearest to it in z is sent
			// to it as if it had entered the trigger.
			BingoTrigger trigger = Engine.SceneObjects.Select(g => g.GetComponent<BingoTrigger>()).FirstOrDefault(t => t != null && t.gameObject.activeInHierarchy);
			MySprite piece = trigger == null ? null : Engine.SceneObjects.Select(g => g.GetComponent<MySprite>()).Where(s => s != null && s.isOnTable() && s.gameObject.activeInHierarchy)
				.OrderBy(s => Math.Abs(s.transform.position.z - trigger.transform.position.z)).FirstOrDefault();
			if (piece == null)
				Console.WriteLine("no piece on the table");
			else
				trigger.SendMessage("OnTriggerEnter", piece.GetComponent<Collider>());
			break;
		case "quit":
			return false;
		case "":
			break;
		default:
			Console.WriteLine("unknown command " + w[0]);
			break;
		}
		// Every command except quit, an empty line included, then runs 0.1 s of game time. The
		// result becomes false once the game asks to quit.
		Engine.Run(0.1f);
		return !Engine.QuitRequested;
	}

	public static void Start()
	{
		// The engine is reset before registration. The loading scene then gets half a second to
		// run.
		Engine.Reset();
		Host.Register();
		Engine.LoadScene("loading");
		Engine.Run(0.5f);
	}

	public static void Main()
	{
		Start();
		string line;
		// The loop ends at end of input or when Command returns false.
		while ((line = Console.ReadLine()) != null && Command(line)) {
		}
		if (!Engine.QuitRequested)
			Application.Quit();
	}
}
