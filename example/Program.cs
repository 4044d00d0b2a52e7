// The start: a console host that plays the game's level through the engine stand-in.
// Commands, one a line, from standard input:
//   wait <seconds> | down <x> <y> | move <x> <y> | up <x> <y> | key <KeyCode> | tap <object name> | quit
using System;
using System.IO;
using UnityEngine;

static class Program
{
	static void Main()
	{
		Engine.Reset(Path.Combine(AppContext.BaseDirectory, "data"));
		MessengerInternal.s_EventRegistry.Clear();
		Scenes.Register();
		Application.LoadLevel(Scenes.Level);
		Engine.Step();
		Status("start");

		string line;
		while ((line = Console.ReadLine()) != null && !Engine.QuitRequested) {
			string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) continue;
			Console.WriteLine("> " + line.Trim());
			switch (words[0]) {
				case "wait": Engine.StepSeconds(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
				case "down": Pointer(words, true); break;
				case "move": Pointer(words, true); break;
				case "up": Pointer(words, false); break;
				case "key":
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
					Input.SetKey(key, true); Engine.Step(); Input.SetKey(key, false); Engine.Step();
					break;
				case "tap": Tap(words[1]); Engine.Step(); break;
				case "quit": Application.Quit(); break;
				default: Console.WriteLine("unknown command: " + words[0]); continue;
			}
			Status(words[0]);
		}
		Engine.Quit();
	}

	static void Pointer(string[] words, bool down)
	{
		Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f);
		Input.SetMouseButton(0, down);
		Engine.Step();
	}

	static void Tap(string name)
	{
		GameObject target = GameObject.Find(name);
		UIButton button = target != null ? target.GetComponent<UIButton>() : null;
		if (button == null) Console.WriteLine("no button named " + name);
		else button.Tap();
	}

	static void Status(string after)
	{
		string title = "";
		Messenger<string>.BroadcastToAllListeners("GetGameTitle", ref title);
		bool over = false;
		Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref over);
		Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
			"[status] t={0:F2} level={1} title=\"{2}\" over={3}", Time.time, Application.loadedLevelName, title, over));
	}
}
