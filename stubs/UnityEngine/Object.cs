// Stand-in for the Unity engine: objects, components, the transform hierarchy and Instantiate/Destroy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class HideInInspector : Attribute { }
	public class SerializeField : Attribute { }

	public class Object
	{
		string _name;
		internal bool _destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
		// a destroyed object compares equal to null, as in Unity
		public static bool operator ==(Object a, Object b) {
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object other ? this == other : base.Equals(o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Engine.Clone(original, null);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Engine.Clone(original, t => { t.position = position; t.rotation = rotation; });
		}
		public static void Destroy(Object obj, float t = 0f) { Engine.Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _Components = new List<Component>();
		internal bool _ActiveSelf = true, _Shown;
		/// <summary>
		/// This stub accepts any string as a tag, and CompareTag just compares strings. In Unity,
		/// setting or comparing a tag that is not defined in the project gives an error.
		/// </summary>
		public string tag = "Untagged";
		public Transform transform { get; private set; }

		public GameObject(string name = "GameObject") {
			this.name = name;
			transform = new Transform();
			transform._GameObject = this;
			_Components.Add(transform);
		}

		public bool activeSelf { get { return _ActiveSelf; } }
		public bool activeInHierarchy {
			get { return !_destroyed && _ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public GameObject gameObject { get { return this; } }
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value) {
			if (_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			_ActiveSelf = value;
			if (!was && activeInHierarchy) Engine.Activate(this);
			else if (was && !activeInHierarchy) Engine.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			Attach(c);
			if (activeInHierarchy) Engine.Wake(c);
			return c;
		}
		internal void Attach(Component c) {
			c._GameObject = this;
			_Components.Add(c);
			Engine.Register(c);
		}

		public T GetComponent<T>() {
			foreach (Component c in _Components) {
				if (!c._destroyed && c is T t) return t;
			}
			return default(T);
		}
		public T GetComponentInChildren<T>() {
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			List<T> list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> list) {
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go._Components) {
				if (!c._destroyed && c is T t) list.Add(t);
			}
			foreach (Transform child in go.transform._Children) Collect(child.gameObject, includeInactive, list);
		}
	}

	public class Component : Object
	{
		internal GameObject _GameObject;
		internal int _Id;
		public GameObject gameObject { get { return _GameObject; } }
		public Transform transform { get { return _GameObject.transform; } }
		public override string name { get { return _GameObject.name; } set { _GameObject.name = value; } }
		public bool CompareTag(string t) { return _GameObject.tag == t; }
		public T GetComponent<T>() { return _GameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _GameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		bool _Enabled = true;
		public bool enabled {
			get { return _Enabled; }
			set {
				if (_Enabled == value) return;
				_Enabled = value;
				if (this is MonoBehaviour && gameObject.activeInHierarchy && ((MonoBehaviour)this)._Awoken) Engine.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _Awoken, _Started;
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float _Seconds;
		public WaitForSeconds(float seconds) { _Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _Owner;
		internal IEnumerator _Routine;
		internal object _Wait;
		internal float _ResumeAt;
		internal int _LastFrame = -1, _LastEof = -1;
		internal bool _Done;
	}

	public sealed class Transform : Component
	{
		internal Transform _Parent;
		internal readonly List<Transform> _Children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		/// <summary>
		/// The parent is read-only in this stub, so it changes only through SetParent. Unity's
		/// parent property can also be set, and it then acts like SetParent with world position
		/// kept.
		/// </summary>
		public Transform parent { get { return _Parent; } }
		public Transform GetChild(int i) { return _Children[i]; }
		/// <summary>
		/// This stub matches only a direct child by its exact name. Unity's Find also takes a path
		/// such as "a/b" to reach deeper children.
		/// </summary>
		public Transform Find(string n) {
			foreach (Transform c in _Children) {
				if (c.name == n) return c;
			}
			return null;
		}

		public Vector3 position {
			get { return _Parent == null ? localPosition : _Parent.TransformPoint(localPosition); }
			set { localPosition = _Parent == null ? value : _Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return _Parent == null ? localRotation : _Parent.rotation * localRotation; }
			set { localRotation = _Parent == null ? value : Quaternion.Inverse(_Parent.rotation) * value; }
		}
		public Vector3 lossyScale {
			get { return _Parent == null ? localScale : Vector3.Scale(_Parent.lossyScale, localScale); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p) {
			return position + rotation * Vector3.Scale(lossyScale, p);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (ReferenceEquals(p, _Parent)) return;
			bool was = gameObject.activeInHierarchy;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (_Parent != null) _Parent._Children.Remove(this);
			_Parent = p;
			if (p != null) p._Children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
			bool now = gameObject.activeInHierarchy;
			if (!was && now) Engine.Activate(gameObject);
			else if (was && !now) Engine.Deactivate(gameObject);
		}

		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 point) { rotation = Quaternion.LookRotation(point - position, Vector3.up); }
		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
		public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
	}
}
