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
		// The message registry is static, so it is emptied after the engine reset and before any
		// scene's components can add listeners.
		Engine.Reset(Path.Combine(AppContext.BaseDirectory, "data"));
		MessengerInternal.s_EventRegistry.Clear();
		Scenes.Register();
		// A mouse, not a touch screen.
		Input.multiTouchEnabled = false;
		// As the level select names the level it loads.
		StreamingLevels.loadedLevelName = Scenes.Level;
		// One step runs after the load and before the first record and status lines are printed.
		Application.LoadLevel(Scenes.Level);
		Engine.Step();
		Record();
		Status("start");

		string line;
		// Stops at the end of standard input or once Engine.QuitRequested is true.
		while ((line = Console.ReadLine()) != null && !Engine.QuitRequested) {
			// A null separator array splits on any whitespace, and RemoveEmptyEntries drops the
			// empty pieces that runs of spaces would leave.
			string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines starting with # are skipped with no echo and no status line.
			if (words.Length == 0 || words[0].StartsWith("#")) continue;
			Console.WriteLine("> " + line.Trim());
			switch (words[0]) {
				// Seconds are parsed with the invariant culture, so 0.5 reads the same under every
				// system locale; words[1] must be present.
				case "wait": Engine.StepSeconds(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
				case "down": Pointer(words, true); break;
				// move keeps button 0 down, so a drag is down, then any number of moves, then up.
				case "move": Pointer(words, true); break;
				case "up": Pointer(words, false); break;
				case "key":
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
					// The key is held for exactly one step and released on the next, so each key
					// command costs two steps.
					Input.SetKey(key, true); Engine.Step(); Input.SetKey(key, false); Engine.Step();
					break;
				case "tap": Tap(words[1]); Engine.Step(); break;
				case "quit": Application.Quit(); break;
				// continue skips the status line for an unknown command.
				default: Console.WriteLine("unknown command: " + words[0]); continue;
			}
			Status(words[0]);
		}
		Record();
		Engine.Quit();
	}

	// The level's saved record, as the level select reads it.
	static void Record()
	{
		// Load gives null when nothing is saved under the key, which prints as none.
		GameModeStrategy.TrackedStats record = Utilities.Load<GameModeStrategy.TrackedStats>("lvl2-5");
		Console.WriteLine(record == null ? "[record] lvl2-5: none" : string.Format("[record] lvl2-5: score {0}, stars {1}/{2}, super stars {3}",
			record.Score, record.m_StarsCollected, record.m_TotalStars, record.SuperStars));
	}

	static void Pointer(string[] words, bool down)
	{
		// Sets the mouse position on the z = 0 plane and the state of button 0, then steps once so
		// the game sees both.
		Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f);
		Input.SetMouseButton(0, down);
		Engine.Step();
	}

	static void Tap(string name)
	{
		// A missing object and an object without a UIButton print the same message; Tap itself
		// does not step, the tap command steps afterwards.
		GameObject target = GameObject.Find(name);
		UIButton button = target != null ? target.GetComponent<UIButton>() : null;
		if (button == null) Console.WriteLine("no button named " + name);
		else button.Tap();
	}

	static void Status(string after)
	{
		// The first LaunchedObject found stands for the character; without one its position prints
		// as -.
		LaunchedObject launched = (LaunchedObject)UnityEngine.Object.FindObjectOfType(typeof(LaunchedObject));
		GameObject character = launched != null ? launched.gameObject : null;
		GameObject fuel = GameObject.Find("Fuel"), score = GameObject.Find("Score"), manager = GameObject.Find("Panel-Manager");
		UIPanelBase panel = manager != null ? manager.GetComponent<UIPanelManager>().CurrentPanel : null;
		Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
			"[status] t={0:F2} character={1} fuel={2} score=\"{3}\" panel={4}",
			Time.time,
			character != null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", character.transform.position.x, character.transform.position.y) : "-",
			fuel != null ? fuel.GetComponent<UIProgressBar>().Value.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) : "-",
			score != null ? score.GetComponent<SpriteText>().Text : "",
			panel != null ? panel.name : "-"));
		// The tally is printed only while the success panel is current, reading its children by
		// the names Scenes.BuildLevelUI gives them.
		if (panel != null && panel.name == "Success-Panel") {
			Func<string, string> text = name => panel.transform.Find(name).GetComponent<SpriteText>().Text;
			Console.WriteLine(string.Format("[tally] level={0} stars={1} fuel left={2} fuel bonus={3} star bonus={4} high score={5}",
				text("Level Name"), text("Stars"), text("Fuel Left"), text("Fuel Bonus"), text("Star Bonus"),
				panel.transform.Find("High Score").gameObject.active ? "shown" : "not shown"));
		}
	}
}
