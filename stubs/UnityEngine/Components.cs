// Stand-in for the Unity engine: physics, animation, rendering and sound components. There is no screen
// or speaker here: renderers keep their values, and texts and sounds are printed.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public bool isKinematic;
		public Vector3 velocity;
		/// <summary>
		/// AddForce does nothing in this stub, unlike Unity, where it changes a non-kinematic
		/// body's velocity.
		/// </summary>
		public void AddForce(Vector3 force) { }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}
		internal virtual Vector3 HalfSize { get { return Vector3.zero; } }
		internal virtual Vector3 Center { get { return Vector3.zero; } }
		// world boxes; rotation is left out
		internal bool Overlaps(Collider o) {
			Vector3 a = transform.TransformPoint(Center), b = o.transform.TransformPoint(o.Center);
			Vector3 ha = HalfSize, hb = o.HalfSize;
			return Mathf.Abs(a.x - b.x) <= ha.x + hb.x && Mathf.Abs(a.y - b.y) <= ha.y + hb.y && Mathf.Abs(a.z - b.z) <= ha.z + hb.z;
		}
		internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		internal override Vector3 Center { get { return center; } }
		internal override Vector3 HalfSize { get { return Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f; } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		internal override Vector3 Center { get { return center; } }
		/// <summary>
		/// Overlap tests treat the sphere as a cube whose half-size is the radius times the largest
		/// scale, unlike Unity's true sphere test.
		/// </summary>
		internal override Vector3 HalfSize {
			get { Vector3 s = Abs(transform.lossyScale); return Vector3.one * (radius * System.Math.Max(s.x, System.Math.Max(s.y, s.z))); }
		}
	}

	// A state may carry clip events (time, method, argument) that the scene gives it, as the clips would;
	// when the state's time passes one, the method is called on the components of the Animator's object.
	public class Animator : Behaviour
	{
		public float speed = 1f;
		Dictionary<string, List<(float time, string method, object arg)>> _Events = new Dictionary<string, List<(float, string, object)>>();
		string _State;
		float _Time;

		public void AddEvent(string state, float time, string method, object arg = null) {
			if (!_Events.ContainsKey(state)) _Events[state] = new List<(float, string, object)>();
			_Events[state].Add((time, method, arg));
		}
		/// <summary>
		/// CrossFade switches state at once and ignores fade, unlike Unity, which blends over that
		/// time.
		/// </summary>
		public void CrossFade(string state, float fade) { Play(state, 0, 0f); }
		public void Play(string state, int layer, float normalizedTime) {
			_State = state;
			_Time = normalizedTime;
		}
		internal void Tick(float dt) {
			if (_State == null) return;
			string state = _State;
			float prev = _Time;
			_Time += dt * speed;
			if (!_Events.TryGetValue(state, out var events)) return;
			foreach (var e in events) {
				if (e.time >= prev && e.time < _Time && _State == state && gameObject.activeInHierarchy) Engine.SendToObject(gameObject, e.method, e.arg);
			}
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		public int sortingOrder;
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = new Color(1, 1, 1, 1);
	}
	public class LineRenderer : Renderer
	{
		Vector3[] _Positions = new Vector3[2];
		public void SetPosition(int index, Vector3 position) { _Positions[index] = position; }
	}
	public class TrailRenderer : Renderer
	{
		public float time = 1f;
	}
	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Mesh : Object { }
	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class Sprite : Object { }
	public class Material : Object
	{
		public Color color = new Color(1, 1, 1, 1);
		Dictionary<string, object> _Values = new Dictionary<string, object>();
		public void SetTexture(string name, Texture value) { _Values[name] = value; }
		public void SetTextureScale(string name, Vector2 value) { _Values[name + "_ST"] = value; }
		public void SetTextureOffset(string name, Vector2 value) { _Values[name + "_Offset"] = value; }
		public void SetFloat(string name, float value) { _Values[name] = value; }
		public float GetFloat(string name) { return _Values.TryGetValue(name, out object v) ? (float)v : 0f; }
	}

	public class Light : Behaviour
	{
		public Color color = new Color(1, 1, 1, 1);
	}

	public class ParticleSystem : Component
	{
		public float time;
		public bool enableEmission = true;
		/// <summary>
		/// Play does nothing in this stub, whereas Unity starts emitting particles.
		/// </summary>
		public void Play() { }
	}

	// a change to the text of an active one is printed, so that the player sees it
	public class TextMesh : Component
	{
		string _Text = "";
		public string text {
			get { return _Text; }
			set { _Text = Engine.ShowText(this, _Text, value); }
		}
	}

	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public void Play() { Engine.Print("music: " + clip.name + (loop ? " (loop)" : "")); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { Engine.Print("sound: " + clip.name + " at " + position); }
	}
}
