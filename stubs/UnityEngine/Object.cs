// Part of the stand-in for the Unity engine: objects, components, game objects, coroutines and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		[NonSerialized] internal bool m_destroyed;
		[NonSerialized] string m_name = "";

		/// <summary>A component's name is its game object's.</summary>
		public string name
		{
			get { return this is Component c ? c.m_gameObject.m_name : m_name; }
			set
			{
				if (this is Component c) c.m_gameObject.m_name = value;
				else m_name = value;
			}
		}

		static bool Alive(Object o) { return o is object && !o.m_destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool la = Alive(a), lb = Alive(b);
			return la && lb ? ReferenceEquals(a, b) : la == lb;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !Alive(this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static T Instantiate<T>(T original) where T : Object { return Clone(original, null, true, false, default(Vector3), default(Quaternion)); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Clone(original, parent, false, false, default(Vector3), default(Quaternion)); }
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object { return Clone(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion)); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return Clone(original, parent, false, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Clone(original, null, false, true, position, rotation); }

		/// <summary>Destroyed at the end of the frame.</summary>
		public static void Destroy(Object obj) { if (obj) PlayerLoop.s_pendingDestroy.Add(obj); }
		internal virtual void DestroyNow()
		{
			m_destroyed = true;
			s_version++;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])Found<T>().Clone(); }
		public static T FindObjectOfType<T>() where T : Object
		{
			var all = Found<T>();
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>Bumped whenever an object or component comes, goes or changes activity.</summary>
		internal static int s_version;
		static readonly Dictionary<Type, KeyValuePair<int, Array>> s_found = new Dictionary<Type, KeyValuePair<int, Array>>();

		/// <summary>What FindObjectsOfType returns, kept until s_version changes (not to be altered).</summary>
		internal static T[] Found<T>() where T : Object
		{
			if (s_found.TryGetValue(typeof(T), out var kept) && kept.Key == s_version) return (T[])kept.Value;
			var found = new List<T>();
			foreach (var go in PlayerLoop.s_objects)
			{
				if (go.m_destroyed || !go.activeInHierarchy) continue;
				if (go is T g) found.Add(g);
				foreach (var c in go.m_components) if (c is T t) found.Add(t);
			}
			var all = found.ToArray();
			s_found[typeof(T)] = new KeyValuePair<int, Array>(s_version, all);
			return all;
		}

		// Cloning. Fields declared on these classes are bookkeeping and never copied.
		static readonly HashSet<Type> s_engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object) };
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] CopiedFields(Type type)
		{
			if (s_fields.TryGetValue(type, out var fields)) return fields;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && !s_engineBases.Contains(t); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
			return s_fields[type] = list.ToArray();
		}

		/// <summary>Copies the fields of src into dst; arrays and generic collections are copied, and
		/// references to objects of a cloned hierarchy point at their clones.</summary>
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (var f in CopiedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map != null && map.TryGetValue(o, out var clone) ? clone : v;
			if (v is Array a)
			{
				var copy = (Array)a.Clone();
				if (map != null && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
					for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
				return copy;
			}
			if (v != null && v.GetType().IsGenericType && v.GetType().Namespace == "System.Collections.Generic")
			{
				var copy = Activator.CreateInstance(v.GetType(), v);
				if (map != null && copy is IList list && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
					for (int i = 0; i < list.Count; i++) list[i] = CopyValue(list[i], map);
				return copy;
			}
			return v;
		}

		static T Clone<T>(T original, Transform parent, bool worldStays, bool pose, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject src = original as GameObject;
			if (original is Component comp) src = comp.gameObject;
			if (src == null)
			{
				var asset = (Object)original.MemberwiseClone();
				CopyFields(original, asset, null);
				asset.name = original.name + "(Clone)";
				return (T)asset;
			}
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Object, Object>>();
			GameObject go = CloneTree(src, map, pairs);
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			go.name = src.name + "(Clone)";
			Transform t = go.transform;
			if (!pose && (parent == null || worldStays))
			{
				t.position = src.transform.position;
				t.rotation = src.transform.rotation;
			}
			if (parent != null) t.SetParent(parent, worldStays);
			if (pose)
			{
				t.position = position;
				t.rotation = rotation;
			}
			go.RefreshTree();
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Object, Object>> pairs)
		{
			var go = new GameObject(src.name, src.transform.GetType());
			go.m_active = src.m_active;
			go.tag = src.tag;
			foreach (var c in src.m_components)
			{
				Component copy = c is Transform ? go.transform : go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
				map[c] = copy;
				pairs.Add(new KeyValuePair<Object, Object>(c, copy));
			}
			map[src] = go;
			foreach (var child in src.transform.m_children)
			{
				var cc = CloneTree(child.gameObject, map, pairs);
				cc.transform.m_parent = go.transform;
				go.transform.m_children.Add(cc.transform);
			}
			return go;
		}
	}

	public partial class Component : Object
	{
		[NonSerialized] internal GameObject m_gameObject;
		[NonSerialized] internal Messages m_messages;
		[NonSerialized] internal Action m_update;
		[NonSerialized] internal bool m_awake, m_on, m_started;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		/// <summary>
		/// Only a setter is declared, so a component's tag cannot be read here, unlike Unity, where
		/// Component.tag can be both read and set.
		/// </summary>
		public string tag { set { m_gameObject.tag = value; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

		internal virtual bool enabledSelf { get { return true; } }

		/// <summary>Runs Awake once the object is active, and notes whether it is on (active and enabled).</summary>
		internal void Refresh()
		{
			if (m_destroyed) return;
			if (!m_awake && m_gameObject.activeInHierarchy)
			{
				m_awake = true;
				Messages.Call(this, m_messages.Awake);
			}
			bool active = m_gameObject.activeInHierarchy;
			if (!active && this is MonoBehaviour mb) mb.StopAllCoroutines();
			m_on = active && enabledSelf && !m_destroyed;
		}

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			m_on = false;
			if (this is MonoBehaviour mb) mb.StopAllCoroutines();
			if (m_awake) Messages.Call(this, m_messages.OnDestroy);
			base.DestroyNow();
			if (!(this is Transform)) m_gameObject.m_components.Remove(this);
		}
	}

	public partial class Behaviour : Component
	{
		[NonSerialized] internal bool m_enabled = true;
		/// <summary>
		/// Setting enabled only reruns Refresh, which sends neither OnEnable nor OnDisable, unlike
		/// Unity, which calls them when a behaviour is switched on or off.
		/// </summary>
		public bool enabled { get { return m_enabled; } set { m_enabled = value; Refresh(); } }
		internal override bool enabledSelf { get { return m_enabled; } }
	}

	public partial class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal List<Coroutine> m_coroutines;

		/// <summary>Runs the routine at once up to its first yield; the player loop resumes it after Update.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { m_owner = this, m_routine = routine };
			if (m_coroutines == null) m_coroutines = new List<Coroutine>();
			m_coroutines.Add(co);
			PlayerLoop.s_coroutines.Add(co);
			PlayerLoop.Step(co);
			return co;
		}

		public void StopAllCoroutines()
		{
			if (m_coroutines == null) return;
			foreach (var co in m_coroutines) co.m_done = true;
			m_coroutines.Clear();
		}

		public static void print(object message) { Debug.Log(message); }
	}

	public sealed partial class GameObject : Object
	{
		[NonSerialized] internal List<Component> m_components = new List<Component>();
		[NonSerialized] internal bool m_active = true;
		[NonSerialized] Transform m_transform;

		public GameObject(string name) : this(name, typeof(Transform)) { }
		internal GameObject(string name, Type transformType)
		{
			this.name = name;
			m_transform = (Transform)Attach((Component)Activator.CreateInstance(transformType, true));
			PlayerLoop.s_objects.Add(this);
		}

		public Transform transform { get { return m_transform; } }
		/// <summary>
		/// Any string is accepted as a tag, unlike Unity, which throws when a tag not defined in
		/// the project is assigned.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeInHierarchy
		{
			get { return m_active && !m_destroyed && (m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (m_active == value) return;
			m_active = value;
			RefreshTree();
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		internal Component Attach(Component c)
		{
			c.m_gameObject = this;
			c.m_messages = Messages.For(c.GetType());
			if (c.m_messages.Update != null) c.m_update = (Action)c.m_messages.Update.CreateDelegate(typeof(Action), c);
			m_components.Add(c);
			if (c.m_messages.InLoop) PlayerLoop.s_components.Add(c);
			s_version++;
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				// A RectTransform takes the place of the plain Transform, as in the engine.
				var old = m_transform;
				var t = (Transform)Activator.CreateInstance(type, true);
				t.m_gameObject = this;
				t.m_messages = old.m_messages;
				t.m_localPosition = old.m_localPosition;
				t.m_localRotation = old.m_localRotation;
				t.m_localScale = old.m_localScale;
				t.m_parent = old.m_parent;
				t.m_children = old.m_children;
				foreach (var child in t.m_children) child.m_parent = t;
				if (t.m_parent != null) t.m_parent.m_children[t.m_parent.m_children.IndexOf(old)] = t;
				m_components[m_components.IndexOf(old)] = t;
				old.m_destroyed = true;
				s_version++;
				return m_transform = t;
			}
			var c = Attach((Component)Activator.CreateInstance(type, true));
			c.Refresh();
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in m_components) if (c is T t) return t;
			return default(T);
		}
		public T GetComponentInChildren<T>()
		{
			var list = new List<T>();
			Collect(list);
			return list.Count > 0 ? list[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>()
		{
			var list = new List<T>();
			Collect(list);
			return list.ToArray();
		}
		/// <summary>
		/// Only each object's own active flag is checked, so a switched-on object under an inactive
		/// parent still yields its components, unlike Unity's default search, which counts only
		/// objects active in the hierarchy.
		/// </summary>
		void Collect<T>(List<T> list)
		{
			// Depth first; objects switched off (activeSelf) are skipped with their children.
			if (!m_active) return;
			foreach (var c in m_components) if (c is T t) list.Add(t);
			foreach (var child in m_transform.m_children) child.m_gameObject.Collect(list);
		}
		/// <summary>
		/// Every object up the chain is searched whether active or not, unlike Unity's default,
		/// which returns only components on active objects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (var t = m_transform; t != null; t = t.m_parent)
			{
				var c = t.m_gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		/// <summary>Calls the method of that name (private ones included) on every component that has it.</summary>
		public void SendMessage(string methodName)
		{
			// When no component has the method, nothing happens, unlike Unity's default
			// RequireReceiver option, which logs an error.
			foreach (var c in m_components.ToArray())
				if (!c.m_destroyed) Messages.Call(c, Messages.Find(c.GetType(), methodName));
		}

		/// <summary>
		/// Only the whole name is compared, unlike Unity, which also accepts a path of names
		/// separated by '/'.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (var go in PlayerLoop.s_objects) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		internal void RefreshTree()
		{
			s_version++;
			foreach (var c in m_components.ToArray()) c.Refresh();
			foreach (var child in m_transform.m_children.ToArray()) child.m_gameObject.RefreshTree();
		}

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			foreach (var c in m_components.ToArray()) c.DestroyNow();
			foreach (var child in m_transform.m_children.ToArray()) child.m_gameObject.DestroyNow();
			if (m_transform.m_parent != null) m_transform.m_parent.m_children.Remove(m_transform);
			base.DestroyNow();
		}
	}

	public partial class ScriptableObject : Object
	{
		/// <summary>
		/// Only Awake is sent to the new instance, unlike Unity, which also calls OnEnable on a
		/// freshly created ScriptableObject.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			var so = (T)Activator.CreateInstance(typeof(T), true);
			Messages.Call(so, Messages.For(typeof(T)).Awake);
			return so;
		}
	}

	public sealed partial class Coroutine
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal int m_frame;
		internal float m_until;
		internal bool m_done;
	}

	public sealed partial class WaitForSeconds
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	/// <summary>The engine messages of one component type, found by name (private and inherited ones too).</summary>
	internal sealed class Messages
	{
		static readonly Dictionary<Type, Messages> s_types = new Dictionary<Type, Messages>();

		internal MethodInfo Awake, Start, Update, OnDestroy;
		internal bool InLoop;

		internal static Messages For(Type type)
		{
			if (s_types.TryGetValue(type, out var m)) return m;
			m = new Messages
			{
				Awake = Find(type, "Awake"), Start = Find(type, "Start"), Update = Find(type, "Update"), OnDestroy = Find(type, "OnDestroy"),
			};
			m.InLoop = m.Start != null || m.Update != null || typeof(UI.Graphic).IsAssignableFrom(type);
			return s_types[type] = m;
		}

		/// <summary>The method of that name with no parameters.</summary>
		internal static MethodInfo Find(Type type, string name)
		{
			MethodInfo found = null;
			for (var t = type; t != null && found == null; t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) found = mi;
			return found;
		}

		/// <summary>Calls the method; an exception is logged and the loop goes on, as in the engine.</summary>
		internal static void Call(object target, MethodInfo method)
		{
			if (method != null) Call(() => method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null));
		}
		internal static void Call(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	public sealed partial class SerializeField : Attribute { }

	public partial class SpaceAttribute : Attribute
	{
		/// <summary>
		/// The height argument is dropped, unlike Unity's SpaceAttribute, which keeps it in its
		/// height field.
		/// </summary>
		public SpaceAttribute(float height) { }
	}

	public sealed partial class CreateAssetMenuAttribute : Attribute { }

	public sealed partial class ExecuteInEditMode : Attribute { }
}
