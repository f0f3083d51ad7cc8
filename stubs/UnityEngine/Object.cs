// Stand-in of Unity's engine API (namespace UnityEngine) so the app's scripts run under .NET; not Unity.
// The object model: Object (with Unity's == for destroyed objects), GameObject, Component, Transform,
// Behaviour, MonoBehaviour, ScriptableObject, Resources and the serialization attributes.
// Messages (Awake, OnEnable, Start, Update, ...) and coroutines are driven by Host (Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Models engine objects in memory. A GameObject owns a component list that starts with its
	/// Transform. A Behaviour keeps awoken and running flags so that Awake, OnEnable and OnDisable
	/// are sent as activity changes. A destroyed flag makes == treat dead objects as null. Message
	/// sending, delayed destruction and coroutines all go through Host.
	/// </summary>
	public class Object
	{
		static int lastInstanceId;
		readonly int instanceId = ++lastInstanceId;
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

		public int GetInstanceID() { return instanceId; }

		/// <summary>Destroys the object after the current frame's updates (or after t seconds), as Unity does.</summary>
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (Alive(obj)) Host.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored, so any live object is torn down; Unity refuses with an
		/// error to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (Alive(obj)) obj.DestroyNow(); }

		/// <summary>Tears the object down: GameObject and Component override this to send OnDisable/OnDestroy.</summary>
		internal virtual void DestroyNow()
		{
			if (destroyed) return;
			destroyed = true;
			Host.SendMessageTo(this, "OnDisable");
			Host.SendMessageTo(this, "OnDestroy");
		}

		static bool Alive(Object o) { return (object)o != null && !o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aAlive = Alive(a), bAlive = Alive(b);
			if (!aAlive && !bAlive) return (object)a == null || (object)b == null || ReferenceEquals(a, b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }

		public override bool Equals(object other)
		{
			if (other == null) return !Alive(this);
			return other is Object o && this == o;
		}
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool activeSelfFlag = true;
		bool wasActiveInHierarchy = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = new Transform();
			transform.owner = this;
			this.components.Add(transform);
			Host.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get; }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool CompareTag(string t) { return tag == t; }

		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get { return !destroyed && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			activeSelfFlag = value;
			RefreshActive();
		}

		/// <summary>After a change of activity (here or above): OnEnable/OnDisable as needed, coroutines stopped when deactivated.</summary>
		internal void RefreshActive()
		{
			if (destroyed) return;
			bool now = activeInHierarchy;
			if (wasActiveInHierarchy && !now)
				foreach (Component c in components.ToArray())
					if (c is MonoBehaviour mb) Host.StopCoroutines(mb, null);
			wasActiveInHierarchy = now;
			foreach (Component c in components.ToArray())
				if (c is Behaviour b) b.RefreshState();
			foreach (Transform child in transform.children.ToArray()) child.gameObject.RefreshActive();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform))
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.owner = this;
			components.Add(c);
			Host.Register(c);
			if (c is Behaviour b) b.RefreshState();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components)
				if (!c.destroyed && c is T t) list.Add(t);
			return list.ToArray();
		}
		public Component[] GetComponents(Type type)
		{
			var list = new List<Component>();
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		/// <summary>Calls the named method on every MonoBehaviour of this GameObject (disabled ones too), as Unity does.</summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed && Host.SendMessageTo(mb, methodName, value))
					received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		/// <summary>
		/// Only an exact name matches; Unity also accepts a path containing '/' and walks the
		/// hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Host.AllGameObjects())
				if (go.activeInHierarchy && go.name == name) return go;
			return null;
		}
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Host.AllGameObjects())
				if (go.activeInHierarchy && go.tag == tag) return go;
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

		internal override void DestroyNow()
		{
			if (destroyed) return;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
			for (int i = components.Count - 1; i >= 0; i--)
				if (i < components.Count && !(components[i] is Transform)) components[i].DestroyNow();
			destroyed = true;
			transform.destroyed = true;
			if (transform.parent != null) transform.parent.children.Remove(transform);
			Host.Unregister(this);
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message) { }
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner?.transform; } }
		public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public bool CompareTag(string t) { return owner.tag == t; }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			owner.SendMessage(methodName, value, options);
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			// Destroying a Transform here destroys its whole GameObject; Unity refuses to destroy
			// a Transform component and logs an error.
			if (this is Transform) { owner.DestroyNow(); return; }
			if (this is Behaviour b) b.Shutdown();
			destroyed = true;
			owner.components.Remove(this);
			Host.Unregister(this);
		}
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;
		internal bool awoken, running, started;

		public bool enabled
		{
			get { return enabledFlag; }
			set { if (enabledFlag == value) return; enabledFlag = value; RefreshState(); }
		}
		public bool isActiveAndEnabled { get { return !destroyed && running; } }

		/// <summary>Awake on first activation, then OnEnable/OnDisable whenever "enabled and active" changes.</summary>
		internal void RefreshState()
		{
			if (destroyed || owner == null) return;
			bool active = owner.activeInHierarchy;
			if (active && !awoken)
			{
				awoken = true;
				Host.SendMessageTo(this, "Awake");
				if (destroyed) return;
				active = owner.activeInHierarchy;
			}
			bool shouldRun = awoken && active && enabledFlag;
			if (shouldRun && !running) { running = true; Host.SendMessageTo(this, "OnEnable"); }
			else if (!shouldRun && running) { running = false; Host.SendMessageTo(this, "OnDisable"); }
		}

		internal void Shutdown()
		{
			if (running) { running = false; Host.SendMessageTo(this, "OnDisable"); }
			if (this is MonoBehaviour mb) Host.StopCoroutines(mb, null);
			if (awoken) Host.SendMessageTo(this, "OnDestroy");
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) Host.StopCoroutines(this, routine); }
		public void StopCoroutine(IEnumerator routine) { if (routine != null) Host.StopCoroutines(this, routine); }
		public void StopAllCoroutines() { Host.StopCoroutines(this, null); }
		public static void print(object message) { Debug.Log(message); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Host.SendMessageTo(so, "Awake");
			Host.SendMessageTo(so, "OnEnable");
			return so;
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
		/// <summary>Rotations are kept as given; a parent's rotation is not applied to its children here.</summary>
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }

		/// <summary>World position: the parents' positions and scales applied (their rotations are not).</summary>
		public Vector3 position
		{
			get
			{
				if (parentTransform == null) return localPosition;
				Vector3 p = parentTransform.position, s = parentTransform.lossyScale, l = localPosition;
				return new Vector3(p.x + s.x * l.x, p.y + s.y * l.y, p.z + s.z * l.z);
			}
			set
			{
				if (parentTransform == null) { localPosition = value; return; }
				Vector3 p = parentTransform.position, s = parentTransform.lossyScale;
				localPosition = new Vector3(Div(value.x - p.x, s.x), Div(value.y - p.y, s.y), Div(value.z - p.z, s.z));
			}
		}
		public Vector3 lossyScale
		{
			get
			{
				if (parentTransform == null) return localScale;
				Vector3 s = parentTransform.lossyScale, l = localScale;
				return new Vector3(s.x * l.x, s.y * l.y, s.z * l.z);
			}
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		public void SetParent(Transform newParent) { SetParent(newParent, true); }
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (ReferenceEquals(newParent, parentTransform)) return;
			for (Transform t = newParent; t != null; t = t.parentTransform)
				if (ReferenceEquals(t, this)) { Debug.LogError("Cannot make a transform a child of itself or its children."); return; }
			Vector3 world = position;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays) position = world;
			gameObject.RefreshActive();
		}

		public Transform root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
	}

	/// <summary>Unity's Resources folder: the host registers the assets (Host.AddResource); Load finds them by path.</summary>
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static Object Load(string path) { return assets.TryGetValue(path, out Object o) && o ? o : null; }
		public static Object Load(string path, Type type) { Object o = Load(path); return o != null && type.IsInstanceOfType(o) ? o : null; }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		/// <summary>
		/// Unloads nothing and returns an operation that is already done, where Unity frees assets
		/// that nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class YieldInstruction { }

	/// <summary>Returned by StartCoroutine; yield it to wait until that coroutine ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int waitKind;          // 0 next frame, 1 game time, 2 end of frame, 3 WWW, 4 another coroutine
		internal int resumeFrame;
		internal double resumeTime;
		internal object waitingOn;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>Finished at once (nothing here loads in the background).</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
}
