// Stand-in for the Unity engine's player loop, written from the game's calls: the host-facing part that
// Unity itself would do (object registry, lifecycle messages, coroutines, frames, scenes, destruction).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal class Invocation { public string m_Method; public float m_Time, m_Repeat; }
		class Pending { public string m_Scene; public bool m_Additive; public AsyncOperation m_Operation; public int m_Frame; }
		class DeferScope : IDisposable { public void Dispose() { if (--s_Defer == 0) FlushAwake(); } }

		static List<GameObject> s_Objects = new List<GameObject>();
		static List<Component> s_AwakeQueue = new List<Component>();
		static int s_Defer;
		static bool s_BuildingAsset, s_InFrame;
		// The frame a load request is made in: the host between frames and the loads at the end of a frame make theirs in the next one.
		static int s_RequestFrame;
		static Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static List<string> s_SceneOrder = new List<string>();
		static List<Pending> s_Loads = new List<Pending>();
		static List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		static List<Action> s_NextFrame = new List<Action>();
		static Dictionary<string, MethodInfo[]> s_Methods = new Dictionary<string, MethodInfo[]>();
		internal static HashSet<Component> s_Awoken = new HashSet<Component>(), s_Started = new HashSet<Component>();

		/// Seconds of game time one frame takes.
		public static float FrameTime = 0.02f;
		public static string DataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "engine-data");
		public static List<string> OpenedURLs = new List<string>();
		public static List<Exception> Exceptions = new List<Exception>();
		public static bool QuitRequested;
		/// Raised by Reset so that other stand-ins can clear their static state.
		public static event Action Resetting;

		public static void Reset(string dataFolder)
		{
			foreach (GameObject go in s_Objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			s_Objects.Clear(); s_AwakeQueue.Clear(); s_Scenes.Clear(); s_SceneOrder.Clear(); s_Loads.Clear(); s_Destroys.Clear(); s_NextFrame.Clear();
			s_Awoken.Clear(); s_Started.Clear(); OpenedURLs.Clear(); Exceptions.Clear();
			s_Defer = 0; s_RequestFrame = 1; s_BuildingAsset = false; QuitRequested = false;
			Time.Reset();
			Input.Reset();
			Application.Reset();
			DataFolder = dataFolder;
			PlayerPrefs.Load();
			if (Resetting != null) Resetting();
		}

		// ---- scenes ----
		public static void RegisterScene(string name, Action builder) { if (!s_SceneOrder.Contains(name)) s_SceneOrder.Add(name); s_Scenes[name] = builder; }
		/// A scene of the downloaded level content: loaded by name, outside the build order (levelCount leaves it out, loadedLevel is -1 while it is loaded).
		public static void RegisterStreamedScene(string name, Action builder) { s_Scenes[name] = builder; }
		internal static int SceneCount { get { return s_SceneOrder.Count; } }
		internal static int SceneIndex(string name) { return s_SceneOrder.IndexOf(name); }
		internal static string SceneName(int index) { return index >= 0 && index < s_SceneOrder.Count ? s_SceneOrder[index] : null; }
		internal static bool IsLoading { get { return s_Loads.Exists(l => l.m_Operation != null); } }

		internal static AsyncOperation RequestLoad(string scene, bool additive, bool async)
		{
			if (scene == null || !s_Scenes.ContainsKey(scene)) {
				Debug.LogError("Level '" + scene + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return async ? new AsyncOperation { isDone = true, progress = 1f } : null;
			}
			Pending p = new Pending { m_Scene = scene, m_Additive = additive, m_Operation = async ? new AsyncOperation() : null, m_Frame = s_RequestFrame };
			if (!async && !s_InFrame) { Load(p); return null; }
			s_Loads.Add(p);
			return p.m_Operation;
		}

		static void Load(Pending p)
		{
			if (!p.m_Additive) {
				foreach (GameObject go in SceneObjects().ToArray())
					if (go.transform.parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
				Application.s_LoadedLevel = SceneIndex(p.m_Scene);
				Application.s_LoadedLevelName = p.m_Scene;
			}
			using (DeferAwake()) s_Scenes[p.m_Scene]();
			if (p.m_Operation != null) { p.m_Operation.isDone = true; p.m_Operation.progress = 1f; }
			foreach (GameObject go in SceneObjects().ToArray()) if (go.active) Send(go, "OnLevelWasLoaded", SceneIndex(p.m_Scene), true);
		}

		/// For the plugin stand-ins: runs the action at the start of the next frame, as a plugin's answer reaches the game.
		public static void RunNextFrame(Action action) { s_NextFrame.Add(action); }

		/// Builds objects that are assets (prefabs): they get no messages and are not in the scene until instantiated.
		public static GameObject Prefab(Func<GameObject> builder)
		{
			bool was = s_BuildingAsset;
			s_BuildingAsset = true;
			try { return builder(); } finally { s_BuildingAsset = was; }
		}

		/// Inside the returned scope, Awake and OnEnable wait until the scope ends, as for the objects of a loading scene.
		public static IDisposable DeferAwake() { s_Defer++; return new DeferScope(); }

		// ---- registry ----
		internal static void Register(GameObject go) { go.m_IsAsset = s_BuildingAsset; s_Objects.Add(go); }
		internal static IEnumerable<GameObject> SceneObjects() { return s_Objects.Where(go => !go.m_Destroyed && !go.m_IsAsset).ToList(); }
		internal static string PathOf(GameObject go) { return go.transform.parent == null ? "/" + go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name; }
		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) { Type t = a.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x)); if (t != null) return t; }
			return null;
		}

		// ---- lifecycle ----
		internal static void Added(Component c)
		{
			if (c.m_GameObject.m_IsAsset) return;
			if (s_Defer > 0) s_AwakeQueue.Add(c);
			else if (c.m_GameObject.active) AwakeAndEnable(c);
		}
		static void FlushAwake()
		{
			while (s_AwakeQueue.Count > 0) {
				Component c = s_AwakeQueue[0];
				s_AwakeQueue.RemoveAt(0);
				if (!c.m_Destroyed && c.m_GameObject.active) AwakeAndEnable(c);
			}
		}
		static void AwakeAndEnable(Component c)
		{
			if (s_Awoken.Add(c)) Call(c, "Awake");
			if (!c.m_Destroyed && IsEnabled(c) && c.m_GameObject.active) Call(c, "OnEnable");
		}
		static bool IsEnabled(Component c) { return !(c is Behaviour) || ((Behaviour)c).m_Enabled; }
		internal static void Activated(GameObject go)
		{
			if (go.m_IsAsset) return;
			foreach (Component c in go.m_Components.ToArray()) {
				if (s_Defer > 0 && s_AwakeQueue.Contains(c)) continue;
				if (!(c is Transform) && go.active && !c.m_Destroyed) AwakeAndEnable(c);
			}
		}
		internal static void Deactivated(GameObject go)
		{
			if (go.m_IsAsset) return;
			foreach (Component c in go.m_Components.ToArray()) {
				if (s_Awoken.Contains(c) && IsEnabled(c)) Call(c, "OnDisable");
				if (c is MonoBehaviour) foreach (Coroutine r in ((MonoBehaviour)c).m_Coroutines) r.m_Done = true;
			}
		}
		internal static void EnabledChanged(Behaviour b)
		{
			if (b.m_GameObject == null || !b.m_GameObject.active || !s_Awoken.Contains(b)) return;
			Call(b, b.m_Enabled ? "OnEnable" : "OnDisable");
		}

		// ---- destruction ----
		internal static void QueueDestroy(Object obj, float delay) { s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }
		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				go.m_Destroyed = true;
				go.transform.m_Destroyed = true;
				go.transform.SetParentLocal(null);
				s_Objects.Remove(go);
				return;
			}
			Component comp = (Component)obj;
			if (comp is Transform) { DestroyNow(comp.gameObject); return; }
			if (s_Awoken.Contains(comp)) {
				if (comp.m_GameObject.active && IsEnabled(comp)) Call(comp, "OnDisable");
				Call(comp, "OnDestroy");
			}
			if (comp is MonoBehaviour) foreach (Coroutine r in ((MonoBehaviour)comp).m_Coroutines) r.m_Done = true;
			comp.m_Destroyed = true;
			comp.m_GameObject.m_Components.Remove(comp);
			s_Awoken.Remove(comp); s_Started.Remove(comp);
		}

		// ---- messages ----
		static MethodInfo[] Methods(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo[] found;
			if (!s_Methods.TryGetValue(key, out found)) {
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
				s_Methods[key] = found = list.ToArray();
			}
			return found;
		}

		/// Calls the method of that name (the overload whose parameter takes the argument, else one without parameters; with no argument, never one that takes a parameter), logging what it throws, as Unity does.
		internal static object CallMethod(Component target, string name, object arg, bool hasArg)
		{
			MethodInfo[] all = Methods(target.GetType(), name);
			MethodInfo m = null;
			foreach (MethodInfo x in all) {
				ParameterInfo[] ps = x.GetParameters();
				if (hasArg && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) { m = x; break; }
			}
			if (m == null) m = all.FirstOrDefault(x => x.GetParameters().Length == 0);
			if (m == null) return null;
			object[] args = m.GetParameters().Length == 0 ? new object[0] : new object[] { arg };
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
		}
		internal static bool HasMethod(Component target, string name) { return Methods(target.GetType(), name).Length > 0; }
		static void Call(Component c, string name)
		{
			if (!HasMethod(c, name)) return;
			object r = CallMethod(c, name, null, false);
			// Any message that returns an IEnumerator is run as a coroutine here, Awake and Update
			// included; Awake cannot be a coroutine in Unity, which starts coroutines only from
			// Start and some event messages.
			if (r is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
		}
		internal static void LogException(Exception e) { Exceptions.Add(e); Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }

		internal static bool Send(GameObject go, string name, object arg, bool hasArg)
		{
			if (!go.active) return false;
			bool any = false;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour && !c.m_Destroyed && HasMethod(c, name)) { any = true; CallMethod(c, name, arg, hasArg); }
			return any;
		}

		/// Sends a message to every active object, as Unity does for application events.
		public static void SendToAll(string name, object arg) { foreach (GameObject go in SceneObjects()) Send(go, name, arg, arg != null); }

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { m_Owner = owner };
			c.m_Stack.Push(routine);
			owner.m_Coroutines.Add(c);
			Advance(c);
			return c;
		}
		static void Advance(Coroutine c)
		{
			c.m_Wait = null;
			while (!c.m_Done && c.m_Stack.Count > 0) {
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { LogException(e); c.m_Done = true; break; }
				if (c.m_Done) break;
				if (!more) { c.m_Stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { c.m_Stack.Push((IEnumerator)y); continue; }
				c.m_Wait = y;
				if (y is WaitForSeconds) c.m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
				return;
			}
			c.m_Done = true;
		}
		static bool Ready(Coroutine c, string phase)
		{
			object w = c.m_Wait;
			if (w is WaitForFixedUpdate) return phase == "fixed";
			if (w is WaitForEndOfFrame) return phase == "end";
			if (phase != "update") return false;
			if (w == null) return true;
			if (w is WaitForSeconds) return Time.time >= c.m_WaitUntil;
			if (w is Coroutine) return ((Coroutine)w).m_Done;
			PropertyInfo done = w.GetType().GetProperty("isDone");
			if (done != null && done.PropertyType == typeof(bool)) return (bool)done.GetValue(w);
			return true;
		}
		static void RunCoroutines(string phase)
		{
			foreach (GameObject go in SceneObjects())
				foreach (Component comp in go.m_Components.ToArray()) {
					MonoBehaviour mb = comp as MonoBehaviour;
					if (mb == null) continue;
					foreach (Coroutine c in mb.m_Coroutines.ToArray())
						if (!c.m_Done && go.active && !mb.m_Destroyed && Ready(c, phase)) Advance(c);
					mb.m_Coroutines.RemoveAll(c => c.m_Done);
				}
		}

		// ---- frames ----
		static List<Component> Live() { List<Component> all = new List<Component>(); foreach (GameObject go in SceneObjects()) if (go.active) all.AddRange(go.m_Components); return all; }
		static void CallAll(string name)
		{
			foreach (Component c in Live())
				if (!c.m_Destroyed && c.m_GameObject.active && IsEnabled(c) && s_Awoken.Contains(c) && s_Started.Contains(c)) Call(c, name);
		}

		public static void Step() { Step(1); }
		public static void Step(int frames) { for (int i = 0; i < frames; i++) Frame(); }
		public static void StepSeconds(float seconds) { for (float t = 0; t < seconds - 1E-4f; t += FrameTime) Frame(); }

		static void Frame()
		{
			s_InFrame = true;
			try {
				Time.BeginFrame(FrameTime);
				s_RequestFrame = Time.frameCount;
				Action[] due = s_NextFrame.ToArray();
				s_NextFrame.Clear();
				foreach (Action action in due) action();
				// No cap is put on the number of fixed steps in one frame; Unity limits it through
				// Time.maximumDeltaTime.
				while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.time + 1E-5f) {
					Time.BeginFixed();
					CallAll("FixedUpdate");
					Physics.AfterFixedStep();
					RunCoroutines("fixed");
					Time.EndFixed();
				}
				// Objects made by a Start get theirs in the same pass, before any Update.
				for (bool started = true; started; ) {
					started = false;
					foreach (Component c in Live())
						if (!c.m_Destroyed && c.m_GameObject.active && IsEnabled(c) && s_Awoken.Contains(c) && s_Started.Add(c)) { started = true; Call(c, "Start"); }
				}
				CallAll("Update");
				RunCoroutines("update");
				RunInvokes();
				CallAll("LateUpdate");
				// OnGUI runs once per frame here; Unity calls it several times a frame, once for
				// each GUI event such as layout, repaint and input.
				CallAll("OnGUI");
				RunCoroutines("end");
				foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
					if (d.Value <= Time.time) { s_Destroys.Remove(d); DestroyNow(d.Key); }
				s_RequestFrame++;
				foreach (Pending p in s_Loads.ToArray())
					if (p.m_Operation == null || p.m_Frame < Time.frameCount) { s_Loads.Remove(p); Load(p); }
				Input.EndFrame();
			}
			finally { s_InFrame = false; }
		}

		static void RunInvokes()
		{
			foreach (Component c in Live()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				foreach (Invocation inv in mb.m_Invokes.ToArray()) {
					if (inv.m_Time > Time.time || !mb.m_Invokes.Contains(inv)) continue;
					if (inv.m_Repeat < 0f) mb.m_Invokes.Remove(inv); else inv.m_Time += Mathf.Max(inv.m_Repeat, FrameTime);
					CallMethod(mb, inv.m_Method, null, false);
				}
			}
		}

		/// The host ends the program: OnApplicationQuit to every object.
		public static void Quit() { SendToAll("OnApplicationQuit", null); }
	}
}
