// Base of the tests: a fresh engine, an empty Messenger registry and a temporary data folder for each test.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Engine.Reset(m_DataFolder);
		MessengerInternal.s_EventRegistry.Clear();
		MakeSingleton._LoadedSingletons.Clear();
	}

	public void Dispose()
	{
		Engine.Reset(m_DataFolder);
		if (Directory.Exists(m_DataFolder)) Directory.Delete(m_DataFolder, true);
	}

	/// StreamingLevels keeps its level list in statics, which live as long as the program: a new run starts them fresh.
	protected static void ForgetLevelList()
	{
		Action<string, object> set = (field, value) => typeof(StreamingLevels).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
		foreach (string name in new[] { "_loadedLevelName", "Levels", "LoadedBundle" }) set(name, null);
		set("StreamingDisabled", false);
		set("LevelsLoaded", false);
		set("_loadedLevel", -1);
	}

	/// A listener on its own object that counts a plain message.
	protected static Func<int> Count(string eventName)
	{
		int count = 0;
		Messenger.AddListener(new GameObject("probe-" + eventName), eventName, () => count++);
		return () => count;
	}

	/// What is logged while the action runs.
	protected static string Logged(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { action(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}

	protected static T Ask<T>(string eventName, T start = default(T))
	{
		Messenger<T>.BroadcastToAllListeners(eventName, ref start);
		return start;
	}
}
