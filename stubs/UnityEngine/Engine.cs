// Stand-in for the Unity engine: the player loop. Not a Unity API: a small driver that the host
// (the example, or a test) calls to run one frame, to feed input, and to begin from an empty world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static int Frame { get; private set; }
		public static TextWriter Out = Console.Out;

		static readonly List<Behaviour> _Behaviours = new List<Behaviour>();
		static readonly List<Collider> _Colliders = new List<Collider>();
		static readonly List<Coroutine> _Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> _Pending = new List<KeyValuePair<Object, float>>();
		static readonly HashSet<long> _Overlaps = new HashSet<long>();
		static readonly List<Component> _Texts = new List<Component>();
		static readonly Dictionary<(Type, string), MethodInfo> _Methods = new Dictionary<(Type, string), MethodInfo>();
		static int _NextId;

		public static void Print(string text) { Out.WriteLine("[" + Frame + "] " + text); }

		// a text that changes or comes into view is printed at the end of the frame, as the player sees it
		internal static string ShowText(Component c, string old, string text) {
			if (old != text) ShowText(c);
			return text;
		}
		static void ShowText(Component c) {
			if (!_Texts.Exists(t => ReferenceEquals(t, c))) _Texts.Add(c);
		}

		// begins from an empty world: every object is destroyed, the clock and input start again
		public static void Reset() {
			foreach (Behaviour b in _Behaviours.ToArray()) DestroyNow(b.gameObject);
			foreach (Collider c in _Colliders.ToArray()) DestroyNow(c.gameObject);
			_Behaviours.Clear(); _Colliders.Clear(); _Coroutines.Clear(); _Texts.Clear(); _Pending.Clear(); _Overlaps.Clear();
			Frame = 0;
			Time.time = 0f;
			Time.timeScale = 1f;
			Input.Clear();
		}

		// one frame: FixedUpdate, trigger messages, Update, coroutines, animation, LateUpdate, end of frame, destroys
		public static void Step() {
			Frame++;
			if (Frame > 1) Time.time += Time.deltaTime * Time.timeScale;
			if (Time.timeScale > 0f) {
				// FixedUpdate runs once per frame here, with the same step as Update. Unity runs
				// FixedUpdate on its own fixed timestep, so a frame there can have no FixedUpdate
				// call or several.
				Call("FixedUpdate");
				Triggers();
			}
			Call("Update");
			Resume(false);
			foreach (Behaviour b in _Behaviours.ToArray()) {
				if (b is Animator a && Live(b)) a.Tick(Time.deltaTime * Time.timeScale);
			}
			Call("LateUpdate");
			Resume(true);
			foreach (Component c in _Texts) {
				string text = c is UI.Text t ? t.text : ((TextMesh)c).text;
				if (!c._destroyed && c.gameObject.activeInHierarchy && text != "") Print(c.name + ": " + text);
			}
			_Texts.Clear();
			for (int i = 0; i < _Pending.Count; i++) {
				if (_Pending[i].Value <= Time.time) { Object o = _Pending[i].Key; _Pending.RemoveAt(i--); DestroyNow(o); }
			}
			_Behaviours.RemoveAll(b => b._destroyed);
			_Colliders.RemoveAll(c => c._destroyed);
			_Coroutines.RemoveAll(c => c._Done);
			Input.NextFrame();
		}

		static bool Live(Behaviour b) { return !b._destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		static void Call(string message) {
			foreach (Behaviour b in _Behaviours.ToArray()) {
				if (!(b is MonoBehaviour mb) || !Live(b)) continue;
				if (!mb._Started) { mb._Started = true; Send(mb, "Start"); }
				if (Live(b)) Send(mb, message);
			}
		}

		static MethodInfo Find(Type t, string name) {
			if (_Methods.TryGetValue((t, name), out MethodInfo found)) return found;
			// the most derived type first, then up through its base classes, private ones included
			for (Type bt = t; bt != null && bt != typeof(MonoBehaviour); bt = bt.BaseType) {
				foreach (MethodInfo m in bt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
				}
				if (found != null) break;
			}
			_Methods[(t, name)] = found;
			return found;
		}

		// calls a message by name; an exception is printed and the frame goes on, as in Unity
		internal static void Send(Component c, string name, object arg = null) {
			MethodInfo m = Find(((object)c).GetType(), name);
			if (m == null) return;
			ParameterInfo[] ps = m.GetParameters();
			try {
				m.Invoke(c, ps.Length == 0 ? null : new object[] { arg });
			} catch (TargetInvocationException e) {
				Print("Exception in " + ((object)c).GetType().Name + "." + name + ": " + e.InnerException);
			}
		}
		internal static void SendToObject(GameObject go, string name, object arg = null) {
			foreach (Component c in go._Components.ToArray()) {
				if (c is MonoBehaviour && !c._destroyed) Send(c, name, arg);
			}
		}

		internal static void Register(Component c) {
			c._Id = _NextId++;
			if (c is Behaviour b) _Behaviours.Add(b);
			if (c is Collider col) _Colliders.Add(col);
		}

		// Awake and OnEnable of a component whose object is active
		internal static void Wake(Component c) {
			if (!(c is MonoBehaviour mb) || mb._destroyed) return;
			if (!mb._Awoken) { mb._Awoken = true; Send(mb, "Awake"); }
			if (mb.enabled && !mb._destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
		}
		internal static void Activate(GameObject go) {
			if (!go.activeInHierarchy || go._Shown) return;
			go._Shown = true;
			foreach (Component c in go._Components.ToArray()) {
				if (c is UI.Text || c is TextMesh) ShowText(c);
				Wake(c);
			}
			foreach (Transform child in go.transform._Children.ToArray()) Activate(child.gameObject);
		}
		internal static void Deactivate(GameObject go) {
			go._Shown = false;
			foreach (Component c in go._Components.ToArray()) {
				if (c is MonoBehaviour mb && mb._Awoken && mb.enabled) Send(mb, "OnDisable");
			}
			foreach (Transform child in go.transform._Children.ToArray()) {
				if (child.gameObject._ActiveSelf) Deactivate(child.gameObject);
			}
		}

		// coroutines: they end when their object is switched off or destroyed
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine co = new Coroutine { _Owner = owner, _Routine = routine };
			_Coroutines.Add(co);
			Advance(co);
			return co;
		}
		static void Advance(Coroutine co) {
			co._LastFrame = Frame;
			if (co._Owner._destroyed || !co._Owner.gameObject.activeInHierarchy) { co._Done = true; return; }
			try {
				if (!co._Routine.MoveNext()) { co._Done = true; return; }
			} catch (Exception e) {
				Print("Exception in coroutine of " + ((object)co._Owner).GetType().Name + ": " + e);
				co._Done = true;
				return;
			}
			co._Wait = co._Routine.Current;
			if (co._Wait is WaitForSeconds ws) co._ResumeAt = Time.time + ws._Seconds;
		}
		static void Resume(bool endOfFrame) {
			foreach (Coroutine co in _Coroutines.ToArray()) {
				if (co._Done) continue;
				if (co._Owner._destroyed || !co._Owner.gameObject.activeInHierarchy) { co._Done = true; continue; }
				if (endOfFrame) {
					if (!(co._Wait is WaitForEndOfFrame) || co._LastEof == Frame) continue;
					co._LastEof = Frame;
				} else {
					if (co._Wait is WaitForEndOfFrame || co._LastFrame == Frame) continue;
					if (co._Wait is WaitForSeconds && Time.time < co._ResumeAt) continue;
					if (co._Wait is Coroutine inner && !inner._Done) continue;
				}
				Advance(co);
			}
		}

		// an overlap that begins between two enabled colliders sends OnTriggerEnter to both sides
		static void Triggers() {
			// This stub sends only OnTriggerEnter, and only on the frame a pair starts to overlap.
			// Unity also sends OnTriggerStay while the pair keeps overlapping and OnTriggerExit
			// when they part, and neither happens here.
			Collider[] cs = _Colliders.FindAll(Touchable).ToArray();
			HashSet<long> now = new HashSet<long>();
			for (int i = 0; i < cs.Length; i++) {
				for (int j = i + 1; j < cs.Length; j++) {
					Collider a = cs[i], b = cs[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if (ra != null && ReferenceEquals(ra, rb)) continue;
					if (!a.Overlaps(b)) continue;
					int ia = a._Id, ib = b._Id;
					long key = Math.Min(ia, ib) * 0x100000000L + Math.Max(ia, ib);
					now.Add(key);
					if (_Overlaps.Contains(key)) continue;
					Enter(a, b);
					Enter(b, a);
				}
			}
			_Overlaps.Clear();
			_Overlaps.UnionWith(now);
		}
		static void Enter(Collider self, Collider other) {
			if (!Touchable(self) || !Touchable(other)) return;
			SendToObject(self.gameObject, "OnTriggerEnter", other);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && !ReferenceEquals(rb.gameObject, self.gameObject) && Touchable(self) && Touchable(other)) {
				SendToObject(rb.gameObject, "OnTriggerEnter", other);
			}
		}
		static bool Touchable(Collider c) { return !c._destroyed && c.enabled && c.gameObject.activeInHierarchy; }

		// Instantiate: a deep copy of the object and its children, references into the copy pointed at the copies
		internal static Object Clone(Object original, Action<Transform> place) {
			GameObject src = original is Component oc ? oc.gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(src, null, map);
			copy.name = src.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in map) {
				if (kv.Key is Component from) CopyFields(from, (Component)kv.Value, map);
			}
			if (place != null) place(copy.transform);
			Activate(copy);
			return map[original];
		}
		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(src.name);
			go.tag = src.tag;
			go._ActiveSelf = src._ActiveSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			Transform t = go.transform;
			t._Parent = parent;
			if (parent != null) parent._Children.Add(t);
			t.localPosition = src.transform.localPosition;
			t.localRotation = src.transform.localRotation;
			t.localScale = src.transform.localScale;
			foreach (Component c in src._Components) {
				if (c is Transform || c._destroyed) continue;
				Component n = (Component)Activator.CreateInstance(((object)c).GetType());
				go.Attach(n);
				map[c] = n;
			}
			foreach (Transform child in src.transform._Children) CopyTree(child.gameObject, t, map);
			return go;
		}
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			for (Type t = ((object)from).GetType(); t != typeof(Component) && t != typeof(Object); t = t.BaseType) {
				bool engineType = t.Assembly == typeof(Engine).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.DeclaringType == typeof(Transform) || f.DeclaringType == typeof(MonoBehaviour)) continue;
					// the engine's own state is copied whole; a script's serialized fields are the public ones
					if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (f.IsInitOnly) continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}
		static object Remap(object v, Dictionary<Object, Object> map) {
			if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
			if (v is Array a) {
				Array copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			return v;
		}

		internal static void Destroy(Object obj, float delay) {
			if (!ReferenceEquals(obj, null)) _Pending.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}
		/// <summary>
		/// This stub sends no OnDisable or OnDestroy message to the scripts it destroys, unlike
		/// Unity, which sends both before a script goes away.
		/// </summary>
		internal static void DestroyNow(Object obj) {
			if (ReferenceEquals(obj, null) || obj._destroyed) return;
			if (obj is GameObject go) {
				Transform t = go.transform;
				if (t._Parent != null) t._Parent._Children.Remove(t);
				t._Parent = null;
				Kill(go);
			} else if (obj is Component c) {
				c._destroyed = true;
				c.gameObject._Components.Remove(c);
			} else {
				obj._destroyed = true;
			}
		}
		static void Kill(GameObject go) {
			go._destroyed = true;
			foreach (Component c in go._Components) c._destroyed = true;
			foreach (Transform child in go.transform._Children) Kill(child.gameObject);
		}
	}
}
