// Stand-in of Unity's engine API (namespace UnityEngine) so the app's scripts run under .NET; not Unity.
// Host is not Unity's: it plays one scene at a time for the example program and the tests. It runs the
// frame loop in fixed steps of game time (Start, Update, coroutines, LateUpdate, OnGUI through
// IMGUIHost), calls the messages by reflection, keeps the coroutines, and feeds the devices
// (touches, keys, GPS, screen, internet). Time is the game time it advances, never the wall clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		/// <summary>Game seconds per frame.</summary>
		public static float FrameStep = 1f / 30f;
		/// <summary>Exceptions thrown in messages and coroutines, and Debug.LogError lines, one line each.</summary>
		public static readonly List<string> Errors = new List<string>();
		public static readonly List<Exception> Exceptions = new List<Exception>();
		/// <summary>Every line logged (Debug.Log/LogWarning/LogError, exceptions) since the last Reset.</summary>
		public static readonly List<string> Logs = new List<string>();
		public static readonly List<string> OpenedURLs = new List<string>();
		/// <summary>A Tap is also a GUI click at the same point (on its Ended frame), as a touch is on a phone (default true).</summary>
		public static bool TapsClickGUI = true;
		/// <summary>Print the log lines on standard output (default true).</summary>
		public static bool EchoLog = true;
		/// <summary>Set by Application.Quit: Step and Run do nothing more until Reset.</summary>
		public static bool QuitRequested { get; internal set; }
		public static bool Paused { get; private set; }

		public static int ScreenWidth { get; private set; } = 720;
		public static int ScreenHeight { get; private set; } = 1280;
		public static float ScreenDpi { get; private set; } = 320;
		public static bool InternetReachable { get; private set; } = true;
		/// <summary>A root certificate the device trusts beside the system's (the web stand-in's), for https.</summary>
		public static System.Security.Cryptography.X509Certificates.X509Certificate2 TrustedRoot;
		public static string PersistentDataPath { get; private set; } = Path.Combine(Path.GetTempPath(), "unity-standin-data");

		internal static double time;
		internal static int frame;
		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
		static bool inEndOfFrame;

		// ---------------------------------------------------------------- scene and settings

		/// <summary>Destroys every object (OnDisable/OnDestroy sent), clears input, coroutines, time, logs and
		/// errors, so a new scene can be played; PlayerPrefs are read again from the new persistentDataPath.
		/// Screen, internet and GPS settings (the device) are kept.</summary>
		public static void Reset(string persistentDataPath)
		{
			foreach (GameObject go in gameObjects.ToArray())
				if (go.transform.parent == null) go.DestroyNow();
			foreach (GameObject go in gameObjects.ToArray()) go.DestroyNow();
			gameObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			time = 0;
			frame = 0;
			Paused = false;
			QuitRequested = false;
			Input.ResetState();
			IMGUIHost.Reset();
			PlayerPrefs.Forget();
			Errors.Clear();
			Exceptions.Clear();
			Logs.Clear();
			OpenedURLs.Clear();
			PersistentDataPath = Path.GetFullPath(persistentDataPath);
			Directory.CreateDirectory(PersistentDataPath);
		}

		public static void SetScreen(int width, int height, float dpi)
		{
			ScreenWidth = width;
			ScreenHeight = height;
			ScreenDpi = dpi;
		}

		/// <summary>Internet off: Application.internetReachability is NotReachable and WWW requests fail.</summary>
		public static void SetInternet(bool reachable) { InternetReachable = reachable; }

		/// <summary>Registers an asset that Resources.Load(path) returns.</summary>
		public static void AddResource(string path, Object asset) { Resources.assets[path] = asset; }

		// ---------------------------------------------------------------- the loop

		/// <summary>Runs frames of FrameStep game seconds each (none while paused or after Application.Quit).</summary>
		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				if (QuitRequested || Paused) return;
				RunFrame();
			}
		}

		/// <summary>Runs frames until the given game seconds have passed.</summary>
		public static void Run(float seconds)
		{
			Step((int)Math.Ceiling(seconds / FrameStep - 1e-4));
		}

		static void RunFrame()
		{
			frame++;
			time += FrameStep;
			Input.BeginFrame();
			if (TapsClickGUI && Input.TapEnded.HasValue)
				IMGUIHost.QueueClick(new Vector2(Input.TapEnded.Value.x, ScreenHeight - Input.TapEnded.Value.y));

			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.started || !b.isActiveAndEnabled) continue;
				b.started = true;
				MethodInfo start = FindMessage(b.GetType(), "Start", System.Type.EmptyTypes);
				if (start != null && typeof(IEnumerator).IsAssignableFrom(start.ReturnType))
				{
					IEnumerator routine = null;
					if (Invoke(b, start, null, out object r)) routine = r as IEnumerator;
					if (routine != null) StartCoroutine(b, routine);
				}
				else SendMessageTo(b, "Start");
			}
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled) SendMessageTo(b, "Update");

			ResumeCoroutines(false);

			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled) SendMessageTo(b, "LateUpdate");

			DoPendingDestroys();

			var onGUI = new List<Action>();
			foreach (MonoBehaviour b in behaviours)
			{
				if (!b.started || !b.isActiveAndEnabled) continue;
				MethodInfo m = FindMessage(b.GetType(), "OnGUI", System.Type.EmptyTypes);
				if (m == null) continue;
				MonoBehaviour target = b;
				onGUI.Add(() => { if (target.isActiveAndEnabled) Invoke(target, m, null, out _); });
			}
			IMGUIHost.RunFrame(onGUI);

			inEndOfFrame = true;
			ResumeCoroutines(true);
			inEndOfFrame = false;
			DoPendingDestroys();
			Input.EndFrame();
		}

		// ---------------------------------------------------------------- devices

		/// <summary>A tap at screen point (x, y), origin bottom left: a Began frame and an Ended frame
		/// (with an empty frame between repeated taps), tapCount 1..taps. Runs those frames. With
		/// TapsClickGUI, each Ended frame also delivers a GUI click at (x, Screen.height - y).</summary>
		public static void Tap(float x, float y, int taps = 1)
		{
			var p = new Vector2(x, y);
			for (int n = 1; n <= taps; n++)
			{
				if (n > 1) Input.QueueFrame();
				Input.QueueFrame(new Touch { fingerId = 0, position = p, phase = TouchPhase.Began, tapCount = n, deltaTime = FrameStep });
				Input.QueueFrame(p, new Touch { fingerId = 0, position = p, phase = TouchPhase.Ended, tapCount = n, deltaTime = FrameStep });
			}
			RunQueued();
		}

		/// <summary>One finger from one screen point to another: Began, `steps` Moved frames, Ended. Runs those frames.</summary>
		public static void Drag(Vector2 from, Vector2 to, int steps = 6)
		{
			Input.QueueFrame(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began, tapCount = 1, deltaTime = FrameStep });
			Vector2 last = from;
			for (int i = 1; i <= steps; i++)
			{
				Vector2 p = Lerp(from, to, (float)i / steps);
				Input.QueueFrame(new Touch { fingerId = 0, position = p, deltaPosition = Sub(p, last), phase = TouchPhase.Moved, tapCount = 1, deltaTime = FrameStep });
				last = p;
			}
			Input.QueueFrame(new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended, tapCount = 1, deltaTime = FrameStep });
			RunQueued();
		}

		/// <summary>Two fingers either side of a screen point (horizontally), their distance going from d1 to d2:
		/// Began, `steps` Moved frames, Ended. Runs those frames.</summary>
		public static void Pinch(Vector2 center, float d1, float d2, int steps = 6)
		{
			for (int i = 0; i <= steps + 1; i++)
			{
				float d = i == 0 ? d1 : i > steps ? d2 : d1 + (d2 - d1) * i / steps;
				float prev = i <= 1 ? d1 : d1 + (d2 - d1) * (i - 1) / steps;
				TouchPhase phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
				float delta = phase == TouchPhase.Moved ? (d - prev) / 2 : 0;
				Input.QueueFrame(
					new Touch { fingerId = 0, position = new Vector2(center.x - d / 2, center.y), deltaPosition = new Vector2(-delta, 0), phase = phase, tapCount = 1, deltaTime = FrameStep },
					new Touch { fingerId = 1, position = new Vector2(center.x + d / 2, center.y), deltaPosition = new Vector2(delta, 0), phase = phase, tapCount = 1, deltaTime = FrameStep });
			}
			RunQueued();
		}

		/// <summary>GPS on with this fix (the location service reports it once started).</summary>
		public static void SetGPS(double latitude, double longitude, float accuracy) { Input.location.SetFix(latitude, longitude, accuracy); }
		/// <summary>GPS turned off by the user: isEnabledByUser false, a started service fails.</summary>
		public static void GPSOff() { Input.location.TurnOff(); }

		/// <summary>The back key: GetKeyDown(KeyCode.Escape) and anyKey true for one frame. Runs that frame.</summary>
		public static void PressEscape()
		{
			Input.QueueKey(KeyCode.Escape);
			Step(1);
		}

		/// <summary>The app goes to the background: OnApplicationPause(true); no frames run until Resume.</summary>
		public static void Pause()
		{
			if (Paused) return;
			Paused = true;
			SendToAll("OnApplicationPause", true);
		}
		public static void Resume()
		{
			if (!Paused) return;
			Paused = false;
			SendToAll("OnApplicationPause", false);
		}

		// GUI input, handed to the IMGUI stand-in; it is delivered in the next frame's OnGUI.
		/// <summary>Queues a click at a GUI point (origin top left); the next Step delivers it.</summary>
		public static void Click(float x, float y) { IMGUIHost.QueueClick(new Vector2(x, y)); }
		/// <summary>Queues a click on the control showing this text or image name; false if none was drawn last frame.</summary>
		public static bool ClickText(string textOrImage) { return IMGUIHost.QueueClickControl(textOrImage); }
		/// <summary>Queues text for the next text field.</summary>
		public static void Type(string text) { IMGUIHost.QueueType(text); }
		/// <summary>The controls drawn in the last frame.</summary>
		public static IReadOnlyList<GUIControlInfo> Controls { get { return IMGUIHost.LastControls; } }

		/// <summary>Runs the queued touch frames; what could not run (paused, quit) is dropped.</summary>
		static void RunQueued()
		{
			Step(Input.QueuedFrames);
			Input.DropQueued();
		}

		static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
		static Vector2 Sub(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }

		// ---------------------------------------------------------------- objects

		internal static void Register(GameObject go) { gameObjects.Add(go); }
		internal static void Register(Component c) { if (c is MonoBehaviour mb) behaviours.Add(mb); }
		internal static void Unregister(GameObject go) { gameObjects.Remove(go); }
		internal static void Unregister(Component c) { if (c is MonoBehaviour mb) behaviours.Remove(mb); }
		internal static IEnumerable<GameObject> AllGameObjects() { return gameObjects.ToArray(); }

		/// <summary>The objects of a type that are alive (in creation order): for tests.</summary>
		public static T[] FindAll<T>() where T : Component
		{
			var list = new List<T>();
			foreach (GameObject go in gameObjects) list.AddRange(go.GetComponents<T>());
			return list.ToArray();
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			pendingDestroys.Add(new KeyValuePair<Object, double>(obj, time + delay));
		}

		static void DoPendingDestroys()
		{
			for (int i = 0; i < pendingDestroys.Count; i++)
			{
				if (pendingDestroys[i].Value > time + 1e-6) continue;
				Object o = pendingDestroys[i].Key;
				pendingDestroys.RemoveAt(i--);
				o.DestroyNow();
			}
		}

		// ---------------------------------------------------------------- messages

		static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();

		/// <summary>The method a Unity message with this name calls: any access, declared by the script's
		/// own classes (not the stand-in's), the most derived first.</summary>
		static MethodInfo FindMessage(System.Type type, string name, System.Type[] args)
		{
			string key = type.AssemblyQualifiedName + "|" + name + "|" + args.Length + (args.Length > 0 ? args[0].Name : "");
			if (messageCache.TryGetValue(key, out MethodInfo found)) return found;
			for (System.Type t = type; t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
			{
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
				if (found != null) break;
			}
			messageCache[key] = found;
			return found;
		}

		/// <summary>Calls a message on one object if it has it; exceptions are logged as Unity does. With a
		/// value, a method taking it is preferred, else one without parameters.</summary>
		internal static bool SendMessageTo(Object target, string name, object value = null)
		{
			if ((object)target == null) return false;
			System.Type type = target.GetType();
			MethodInfo m = null;
			object[] args = null;
			if (value != null)
			{
				m = FindMessage(type, name, new[] { value.GetType() });
				if (m != null) args = new[] { value };
			}
			if (m == null) m = FindMessage(type, name, System.Type.EmptyTypes);
			if (m == null) return false;
			Invoke(target, m, args, out _);
			return true;
		}

		static bool Invoke(object target, MethodInfo m, object[] args, out object result)
		{
			try
			{
				result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
				return true;
			}
			catch (Exception e)
			{
				ReportException(e);
				result = null;
				return false;
			}
		}

		static void SendToAll(string name, object value)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.destroyed && b.awoken && b.gameObject.activeInHierarchy) SendMessageTo(b, name, value);
		}

		/// <summary>Logs an exception in one line, as Unity's console shows it, and keeps it in Errors.</summary>
		public static void ReportException(Exception e)
		{
			string where = "";
			StackFrame top = new StackTrace(e, false).FrameCount > 0 ? new StackTrace(e, false).GetFrame(0) : null;
			MethodBase mb = top?.GetMethod();
			if (mb != null) where = " (at " + mb.DeclaringType?.FullName + "." + mb.Name + ")";
			string line = e.GetType().Name + ": " + e.Message + where;
			Exceptions.Add(e);
			Errors.Add(line);
			WriteLog(line);
		}

		internal static void WriteLog(string line)
		{
			Logs.Add(line);
			if (EchoLog) Console.WriteLine(line);
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, object which)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (ReferenceEquals(c.owner, owner) && (which == null || which == c || which == c.routine))
				{
					c.done = true;
					coroutines.Remove(c);
				}
		}

		/// <summary>Runs a coroutine to its next yield and decides when it goes on.</summary>
		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				bool more;
				try { more = c.routine.MoveNext(); }
				catch (Exception e) { ReportException(e); more = false; }
				if (c.done) return;
				if (!more) { Finish(c); return; }

				object y = c.routine.Current;
				if (y is WaitForSeconds w) { c.waitKind = 1; c.resumeTime = time + w.seconds; }
				else if (y is WaitForEndOfFrame) { c.waitKind = 2; c.resumeFrame = inEndOfFrame ? frame + 1 : frame; }
				else if (y is WWW www) { c.waitKind = 3; c.waitingOn = www; c.resumeFrame = frame + 1; }
				else if (y is Coroutine || y is IEnumerator)
				{
					Coroutine child = y as Coroutine ?? StartCoroutine(c.owner, (IEnumerator)y);
					if (child == null || child.done) continue;
					c.waitKind = 4;
					c.waitingOn = child;
					child.waiters.Add(c);
				}
				else { c.waitKind = 0; c.resumeFrame = frame + 1; }
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			coroutines.Remove(c);
			foreach (Coroutine waiter in c.waiters.ToArray())
				if (!waiter.done && waiter.waitingOn == c) { waiter.waitingOn = null; Advance(waiter); }
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				bool go;
				switch (c.waitKind)
				{
					case 0: go = !endOfFrame && frame >= c.resumeFrame; break;
					case 1: go = !endOfFrame && time + 1e-6 >= c.resumeTime; break;
					case 2: go = endOfFrame && frame >= c.resumeFrame; break;
					case 3: go = !endOfFrame && frame >= c.resumeFrame && ((WWW)c.waitingOn).isDone; break;
					default: go = false; break;
				}
				if (go) Advance(c);
			}
		}
	}

	/// <summary>Game time, advanced by the host loop in fixed steps.</summary>
	public static class Time
	{
		public static float time { get { return (float)Host.time; } }
		public static float deltaTime { get { return Host.FrameStep; } }
	}
}
