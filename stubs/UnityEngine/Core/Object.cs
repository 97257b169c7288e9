// Stand-in for Unity's object model: Object (fake null, Destroy, Instantiate, Find), GameObject, Component,
// Behaviour, ScriptableObject. Scene state and messages live in Engine (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Unity objects here are plain C# objects whose destroyed flag makes them compare equal to
	/// null, while Engine's lists hold the scene. A new GameObject or component gets its owner
	/// through Engine.pendingOwner in the Component constructor. Unlike Unity, members of a
	/// destroyed object still work instead of throwing MissingReferenceException.
	/// </summary>
	public class Object
	{
		string m_Name = "";
		internal bool destroyed;

		public string name
		{
			get => this is Component c ? c.gameObject.name : m_Name;
			set { if (this is Component c) c.gameObject.name = value; else m_Name = value; }
		}

		static bool IsNull(Object o) => (object)o == null || o.destroyed;

		public static implicit operator bool(Object o) => !IsNull(o);

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object x ? this == x : o == null && IsNull(this);
		public override int GetHashCode() => base.GetHashCode();

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (obj) Engine.destroyQueue.Add((obj, Engine.time + t));
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// There is a single scene and it is never unloaded.
		}

		public static Object Instantiate(Object original) => Clone(original, null, false, default, default);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, default, default);

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy || go.IsAsset) continue;
				foreach (Component c in go.components)
				{
					if (c is T t) found.Add(t);
				}
			}
			return found.ToArray();
		}

		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		// A deep copy of the hierarchy: components are copied field by field, references into the copied
		// hierarchy are remapped, serializable data is copied. The copy's Awake/OnEnable run before returning.
		static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!(original is GameObject) && !(original is Component))
			{
				// Other objects, such as a ScriptableObject, get a shallow member copy, so
				// reference fields like lists stay shared with the original. Unity instead copies
				// their serialized data into new collections.
				Object copy = (Object)memberwiseClone.Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject src = original is Component oc ? oc.gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(src, null, map);
			root.name = src.name + "(Clone)";
			foreach (Object c in map.Values)
			{
				// Fields of the copied components themselves keep the original's values,
				// serialized or not, apart from remapped references. Unity instead gives fields it
				// does not serialize the values of a freshly constructed component.
				if (c is Component && !(c is Transform)) RemapFields(c, c.GetType(), map, 0, null);
			}
			if (parent != null) root.transform.SetParent(parent, false);
			else if (!place)
			{
				place = true;
				position = src.transform.position;
				rotation = src.transform.rotation;
			}
			if (place)
			{
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			Engine.ActivationChanged(root, false);
			return map[original];
		}

		static GameObject CloneTree(GameObject s, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(s.name) { layer = s.layer, tag = s.tag };
			g.activeSelf = s.activeSelf;
			g.transform.CopyFrom(s.transform);
			if (parent != null) g.transform.Attach(parent);
			map[s] = g;
			map[s.transform] = g.transform;
			for (int i = 1; i < s.components.Count; i++)
			{
				var c = (Component)memberwiseClone.Invoke(s.components[i], null);
				c.m_GameObject = g;
				if (c is MonoBehaviour mb)
				{
					mb.awoken = mb.started = mb.onEnabled = false;
					Engine.behaviours.Add(mb);
				}
				g.components.Add(c);
				map[s.components[i]] = c;
			}
			foreach (Transform child in s.transform.children)
			{
				CloneTree(child.gameObject, g.transform, map);
			}
			return g;
		}

		// Fields of a copied serializable object that Unity would not serialize take the values of a fresh instance.
		static void RemapFields(object obj, Type type, Dictionary<Object, Object> map, int depth, object fresh)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(obj);
					bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute));
					object n = fresh != null && !serialized ? f.GetValue(fresh) : Remap(v, map, depth);
					if (!ReferenceEquals(v, n)) f.SetValue(obj, n);
				}
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v is null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t.IsValueType || v is string || v is Delegate || depth > 8) return v;
			if (v is Array a)
			{
				var na = (Array)a.Clone();
				for (int i = 0; i < na.Length; i++) na.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) nl.Add(Remap(x, map, depth + 1));
				return nl;
			}
			bool serialized = t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
			if (!serialized && !(t.Namespace ?? "").StartsWith("UnityEngine")) return v;
			object copy = memberwiseClone.Invoke(v, null);
			bool ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
			RemapFields(copy, t, map, depth + 1, ctor ? Activator.CreateInstance(t, true) : null);
			return copy;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool asset;
		bool m_Active = true;

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			this.asset = asset;
			Engine.pendingOwner = this;
			// Every GameObject here gets a RectTransform, whereas a new GameObject in Unity gets a
			// plain Transform.
			transform = new RectTransform();
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public GameObject gameObject => this;
		public Transform transform { get; }
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag, whereas Unity throws when the tag is not defined in the
		/// project.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf { get => m_Active; internal set => m_Active = value; }
		public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		internal bool IsAsset => transform.root.gameObject.asset;
		// Whether its behaviours get messages.
		internal bool Live => !destroyed && activeInHierarchy && !IsAsset;

		public void SetActive(bool value)
		{
			if (value == m_Active) return;
			bool was = Live;
			m_Active = value;
			Engine.ActivationChanged(this, was);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t) return t;
			}
			return default;
		}

		internal Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components)
			{
				if (c is T t) list.Add(t);
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.components)
			{
				if (c is T t) list.Add(t);
			}
			foreach (Transform child in go.transform.children)
			{
				Collect(child.gameObject, includeInactive, list);
			}
		}

		/// <summary>
		/// Inactive objects are searched too, whereas Unity's GetComponentInParent skips components
		/// on inactive GameObjects unless includeInactive is passed.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		internal Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type q in new[] { r.m_Type0, r.m_Type1 })
				{
					if (q != null && !q.IsAbstract && GetComponent(q) == null) AddComponent(q);
				}
			}
			Engine.pendingOwner = this;
			var c = (Component)Activator.CreateInstance(type, true);
			components.Add(c);
			if (c is MonoBehaviour mb)
			{
				Engine.behaviours.Add(mb);
				if (Live) Engine.Wake(mb);
			}
			return c;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public Component()
		{
			m_GameObject = Engine.pendingOwner;
			Engine.pendingOwner = null;
		}

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && mb.awoken && gameObject.Live)
				{
					if (value && !mb.onEnabled) Engine.Enable(mb);
					else if (!value && mb.onEnabled) Engine.Disable(mb);
				}
			}
		}

		public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
	}

	public class ScriptableObject : Object
	{
	}
}
