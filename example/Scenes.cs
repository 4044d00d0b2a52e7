// The example's scenes, built in code from the game's own components as the Unity scenes would hold them.
using UnityEngine;

static class Scenes
{
	public const string Level = "W2-L5";
	public const string LevelUI = "Level-UI";

	public static void Register()
	{
		Engine.RegisterScene(Level, BuildLevel);
		Engine.RegisterScene(LevelUI, BuildLevelUI);
		// The store's UI scene, which GameManager loads beside every level.
		Engine.RegisterScene("Goodies-UI", () => { });
	}

	static void BuildLevel()
	{
		GameObject manager = new GameObject("GameManager");
		manager.AddComponent<GameManager>().m_UIScene = LevelUI;
		GameModeStrategy mode = manager.AddComponent<GameModeStrategy>();
		mode.m_Title = "Bubble Bounce";
	}

	static void BuildLevelUI()
	{
		new GameObject("UI");
	}
}
