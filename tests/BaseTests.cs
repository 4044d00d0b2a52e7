/*
 * Tests level start-up, the Messenger event system and the loading of a saved level record by
 * building objects through the engine stub, stepping frames and checking the results. The two
 * level tests share LoadLevel, which registers a level scene whose GameManager names its UI scene
 * and whose GameModeStrategy sets the title and time limit. The Messenger tests attach listeners
 * to GameObjects and then broadcast to one object, to its hierarchy or to every listener. The last
 * test feeds Utilities.Load a stored record string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelStartTests : GameTest
{
	/// <summary>
	/// "Level-UI" is the scene named by m_UIScene. "Goodies-UI" is registered too because loading
	/// the level also brings in its root, which the first test asserts.
	/// </summary>
	void LoadLevel(string name, float matchTime)
	{
		Engine.RegisterScene(name, () => {
			GameObject manager = new GameObject("GameManager");
			manager.AddComponent<GameManager>().m_UIScene = "Level-UI";
			GameModeStrategy mode = manager.AddComponent<GameModeStrategy>();
			mode.m_Title = "Bounce";
			mode.m_MatchTimeLimit = matchTime;
		});
		Engine.RegisterScene("Level-UI", () => new GameObject("UI Root"));
		Engine.RegisterScene("Goodies-UI", () => new GameObject("Goodies Root"));
		Application.LoadLevel(name);
	}

	[Fact]
	public void LevelLoadsItsUISceneAndNamesItself()
	{
		// The counter is made before the load so it catches the DoneLoading message sent while the
		// level loads.
		Func<int> doneLoading = Count("DoneLoading");
		LoadLevel("W2-L5", 600f);
		Engine.StepSeconds(2f);

		// The level name "W2-L5" gives the prefix "2-5", and the title joins that prefix with
		// m_Title: "2-5: Bounce".
		Assert.Equal("2-5", Ask<string>("GetLevelPrefix"));
		Assert.Equal("2-5: Bounce", Ask<string>("GetGameTitle"));
		Assert.NotNull(GameObject.Find("UI Root"));
		Assert.NotNull(GameObject.Find("Goodies Root"));
		Assert.Equal(1, doneLoading());
	}

	[Fact]
	public void MatchEndsWhenTheTimerRunsOut()
	{
		Func<int> matchOver = Count("MatchOver");
		// With a 1-second limit, the match is still running after 0.5 s. After another 0.6 s (1.1
		// s in all) it is over, and MatchOver has been sent exactly once.
		LoadLevel("W1-L1", 1f);
		Engine.StepSeconds(0.5f);
		Assert.False(Ask<bool>("IsGameOver"));
		Engine.StepSeconds(0.6f);
		Assert.True(Ask<bool>("IsGameOver"));
		Assert.Equal(1, matchOver());
	}
}

public class MessengerTests : GameTest
{
	[Fact]
	public void EveryListenerOnTheSameObjectIsHeardOnceAndRemovedAlone()
	{
		GameObject target = new GameObject("target");
		List<string> heard = new List<string>();
		Callback first = () => heard.Add("first");
		Messenger.AddListener(target, "Ping", first);
		// The same delegate is added twice, yet the expected output has "first" once per
		// broadcast, so a duplicate add does not make a second call.
		Messenger.AddListener(target, "Ping", first);
		Messenger.AddListener(target, "Ping", () => heard.Add("second"));
		Messenger.Broadcast(target, "Ping");
		// This second, global broadcast reaches the same target again, so each listener appears
		// twice, in the order it was added.
		Messenger.BroadcastToAllListeners("Ping");
		Assert.Equal(new[] { "first", "second", "first", "second" }, heard);

		heard.Clear();
		// Removing first leaves the separately added second listener in place.
		Messenger.RemoveListener(target, "Ping", first);
		Messenger.Broadcast(target, "Ping");
		Assert.Equal(new[] { "second" }, heard);
	}

	[Fact]
	public void BroadcastReachesTheObjectThenItsChildrenDepthFirstAndPassesRefChanges()
	{
		GameObject root = new GameObject("root"), a = new GameObject("a"), a1 = new GameObject("a1"), b = new GameObject("b");
		// The hierarchy is root with children a and b, and a has child a1. The order "root a a1 b
		// " shows that a's child is visited before a's sibling b.
		a.transform.parent = root.transform; a1.transform.parent = a.transform; b.transform.parent = root.transform;
		foreach (GameObject go in new[] { root, a, a1, b }) {
			string name = go.name;
			// Each listener appends its object's name to the string passed by ref, so every change
			// reaches the caller's variable.
			Messenger<string>.AddListener(go, "Visit", (ref string path) => path += name + " ");
		}
		string visited = "";
		Messenger<string>.Broadcast(root, "Visit", ref visited);
		Assert.Equal("root a a1 b ", visited);

		visited = "";
		// The extra true argument limits the broadcast to root alone, which the result "root "
		// shows.
		Messenger<string>.Broadcast(root, "Visit", ref visited, true);
		Assert.Equal("root ", visited);
	}

	[Fact]
	public void ListenerOfAnotherSignatureMakesBroadcastThrow()
	{
		GameObject target = new GameObject("target");
		Messenger<int>.AddListener(target, "Value", (ref int v) => v = 1);
		float f = 0f;
		// The listener was registered with an int argument. Broadcasting the same message with a
		// float argument, or with none, throws Exception.
		Assert.Throws<Exception>(() => Messenger<float>.Broadcast(target, "Value", ref f));
		Assert.Throws<Exception>(() => Messenger.Broadcast(target, "Value"));
	}

	[Fact]
	public void ListenerRemovedDuringBroadcastToAllDoesNotBreakIt()
	{
		GameObject first = new GameObject("first"), second = new GameObject("second");
		int calls = 0;
		Callback secondHandler = () => calls++;
		// The first listener removes the second one's handler during the broadcast. The second
		// still runs in that pass (calls 2) but not in the next (calls 3).
		Messenger.AddListener(first, "Tick", () => { calls++; Messenger.RemoveListener(second, "Tick", secondHandler); });
		Messenger.AddListener(second, "Tick", secondHandler);
		Messenger.BroadcastToAllListeners("Tick");
		Assert.Equal(2, calls);
		Messenger.BroadcastToAllListeners("Tick");
		Assert.Equal(3, calls);
	}
}

public class SavedRecordTests : GameTest
{
	[Fact]
	public void RecordWrittenBeforeVersionsStillLoads()
	{
		// The record is an array of [field, type, value] triples with no SuperStars entry. Loading
		// fills the named fields (Score 500, m_StarsCollected 1) and leaves SuperStars at 0.
		PlayerPrefs.SetString("lvl1-1", "[[\"m_StarsCollected\",\"System.Int32\",\"1\"],[\"m_Bounces\",\"System.Int32\",\"2\"],"
			+ "[\"m_BounceScore\",\"System.Int32\",\"20\"],[\"m_BrokenBricks\",\"System.Int32\",\"0\"],[\"m_TotalStars\",\"System.Int32\",\"3\"],"
			+ "[\"m_TotalBricks\",\"System.Int32\",\"0\"],[\"Score\",\"System.Int32\",\"500\"]]");
		GameModeStrategy.TrackedStats loaded = Utilities.Load<GameModeStrategy.TrackedStats>("lvl1-1");
		Assert.Equal(500, loaded.Score);
		Assert.Equal(1, loaded.m_StarsCollected);
		Assert.Equal(0, loaded.SuperStars);
	}
}
