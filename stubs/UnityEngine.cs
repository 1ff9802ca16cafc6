// Stand-in for the Unity engine: only the members that the game's scripts call, with a plain frame
// loop, a bounds-overlap physics step and resources read from the output's Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine.Events {
	public delegate void UnityAction<T0>(T0 arg0);
}

namespace UnityEngine.UI {
	public class Text : Component { public string text = ""; }
}

namespace UnityEngine {
	public enum KeyCode { Space, Return, Escape, LeftControl, C }
	public enum ForceMode2D { Force, Impulse }
	public enum ScreenOrientation { Portrait }
	public enum RuntimePlatform { Android, IPhonePlayer, OSXPlayer }

	[AttributeUsage(AttributeTargets.Method)]
	public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 one => new Vector2(1, 1);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		/// <summary>
		/// Compares each component exactly, whereas Unity's Vector3 equality allows a tiny
		/// tolerance, so nearly equal vectors differ here.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object o) => o is Vector3 v && v == this;
		public override int GetHashCode() => (x, y, z).GetHashCode();
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	// Rotations are kept as Euler angles; a 2D game turns only about z.
	public struct Quaternion {
		public Vector3 eulerAngles;
		public static Quaternion identity => new Quaternion();
		public static Quaternion Euler(Vector3 e) => new Quaternion { eulerAngles = e };
		public static Quaternion Inverse(Quaternion q) => Euler(Vector3.zero - q.eulerAngles);
		public static Quaternion operator *(Quaternion a, Quaternion b) => Euler(a.eulerAngles + b.eulerAngles);
		/// <summary>
		/// Only the z angle is applied, so x and y turns are ignored, whereas Unity rotates by the
		/// full rotation. Combining by adding angles likewise matches Unity only for turns about
		/// one axis.
		/// </summary>
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			double r = q.eulerAngles.z * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
			return new Vector3((float)(v.x * c - v.y * s), (float)(v.x * s + v.y * c), v.z);
		}
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
		public static Color Lerp(Color x, Color y, float t) {
			t = Math.Clamp(t, 0, 1);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}
	}

	public struct Bounds {
		public Vector3 center, extents;
		public Bounds(Vector3 center, Vector3 extents) { this.center = center; this.extents = extents; }
	}

	public static class Mathf {
		public static float Abs(float f) => Math.Abs(f);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Exp(float p) => MathF.Exp(p);
		public static float MoveTowards(float current, float target, float maxDelta) =>
			Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
	}

	public static class Random {
		static readonly System.Random s_Random = new System.Random(1);
		/// <summary>
		/// The generator is seeded with 1, so every run gets the same sequence, unlike Unity. This
		/// float range also never returns max, which Unity's range includes.
		/// </summary>
		public static float Range(float min, float max) => min + (float)s_Random.NextDouble() * (max - min);
		public static int Range(int min, int max) => max <= min ? min : s_Random.Next(min, max);
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
	}

	public static class Time {
		/// <summary>
		/// Gives a fixed step of one frame at the target rate, 30 frames per second by default,
		/// instead of Unity's measured frame time.
		/// </summary>
		public static float deltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
	}

	public static class Screen {
		public static int width { get; internal set; } = 1080;
		public static int height { get; internal set; } = 1920;
		public static ScreenOrientation orientation { get; set; }
	}

	public static class Application {
		internal static bool s_Quit;
		public static int targetFrameRate { get; set; } = -1;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static void Quit() { s_Quit = true; }
	}

	public static class Input {
		internal static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		internal static bool s_MouseDown;
		public static Vector3 mousePosition { get; internal set; }
		public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key);
		/// <summary>
		/// Reads the same one-frame set as GetKeyDown, so a held key is never seen past its frame,
		/// unlike Unity's GetKey.
		/// </summary>
		public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
		public static bool GetMouseButtonDown(int button) => button == 0 && s_MouseDown;
	}

	public static class PlayerPrefs {
		const string FILE = "PlayerPrefs.json";
		static Dictionary<string, string> s_Prefs;
		static Dictionary<string, string> Prefs => s_Prefs ??= File.Exists(FILE)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FILE)) : new Dictionary<string, string>();
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static int GetInt(string key) => Prefs.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : 0;
		public static void SetInt(string key, int value) { Prefs[key] = value.ToString(); }
		public static float GetFloat(string key) =>
			Prefs.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : 0;
		public static void SetFloat(string key, float value) { Prefs[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
		public static void Save() { File.WriteAllText(FILE, JsonSerializer.Serialize(Prefs)); }
	}

	public class Object {
		internal bool m_Destroyed;
		public string name;

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator ==(Object a, Object b) {
			bool aNull = a is null || a.m_Destroyed, bNull = b is null || b.m_Destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object other && this == other;
		public override int GetHashCode() => base.GetHashCode();

		internal Object Copy() => (Object)MemberwiseClone();

		public static T Instantiate<T>(T original) where T : Object {
			var clone = ((GameObject)(Object)original).Clone(null);
			Scene.AwakeAll(clone);
			return (T)(Object)clone;
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			var clone = ((GameObject)(Object)original).Clone(null);
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			Scene.AwakeAll(clone);
			return (T)(Object)clone;
		}

		/// <summary>
		/// Removal happens at once and only for game objects. A component passed here stays
		/// attached, whereas Unity removes it and destroys objects at the end of the frame.
		/// </summary>
		public static void Destroy(Object obj) {
			if (obj is GameObject go) {
				go.transform.parent = null;
				go.Remove();
			}
		}
	}

	public class GameObject : Object {
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_Active = true;
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene) {
			this.name = name;
			transform = (Transform)Attach(new Transform());
			if (inScene) Scene.s_Objects.Add(this);
		}

		public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value) { m_Active = value; }

		public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();

		public T GetComponentInChildren<T>() {
			var own = GetComponent<T>();
			return own != null ? own : transform.m_Children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
		}

		public T AddComponent<T>() where T : Component, new() {
			var component = (T)Attach(new T());
			// Awake runs here even when the object is inactive, whereas Unity delays it until the
			// object is first active.
			if (component is MonoBehaviour behaviour) Scene.Call(behaviour, "Awake");
			return component;
		}

		public static GameObject FindGameObjectWithTag(string tag) => Scene.s_Objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);

		internal Component Attach(Component component) {
			component.gameObject = this;
			m_Components.Add(component);
			return component;
		}

		internal GameObject Clone(Transform parent) {
			var clone = new GameObject(parent == null ? name + "(Clone)" : name, true) { tag = tag, m_Active = m_Active };
			clone.transform.parent = parent;
			clone.transform.localPosition = transform.localPosition;
			clone.transform.localRotation = transform.localRotation;
			clone.transform.localScale = transform.localScale;
			foreach (var component in m_Components.Where(c => !(c is Transform))) {
				clone.Attach((Component)component.Copy());
			}
			foreach (var child in transform.m_Children) {
				child.gameObject.Clone(clone.transform);
			}
			return clone;
		}

		internal void Remove() {
			m_Destroyed = true;
			Scene.s_Objects.Remove(this);
			foreach (var child in transform.m_Children.ToList()) child.gameObject.Remove();
		}
	}

	public class Component : Object {
		[JsonIgnore] public GameObject gameObject { get; internal set; }
		[JsonIgnore] public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component {
		private Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent {
			get { return m_Parent; }
			set {
				m_Parent?.m_Children.Remove(this);
				m_Parent = value;
				m_Parent?.m_Children.Add(this);
			}
		}

		public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition); }
			set {
				if (parent == null) { localPosition = value; return; }
				var s = parent.lossyScale;
				var p = Quaternion.Inverse(parent.rotation) * (value - parent.position);
				localPosition = new Vector3(p.x / s.x, p.y / s.y, s.z == 0 ? 0 : p.z / s.z);
			}
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Transform GetChild(int index) => m_Children[index];
		/// <summary>
		/// Only a direct child with the exact name matches here; a path with slashes, which Unity's
		/// Find follows, finds nothing.
		/// </summary>
		public Transform Find(string childName) => m_Children.FirstOrDefault(c => c.gameObject.name == childName);
		public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
	}

	public class MonoBehaviour : Component {
		internal bool m_Started;
	}

	public class ScriptableObject : Object { }
	public class Sprite : Object { }
	public class AudioClip : Object { }
	public class ParticleSystem : Component { }
	public class CanvasGroup : Component { public float alpha = 1; }

	public class SpriteRenderer : Component {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Playing never ends on its own here, so isPlaying stays true after the point where a
		/// non-looping clip would have finished in Unity.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Camera : Component {
		public float orthographicSize = 5;
		public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float halfHeight = orthographicSize, halfWidth = orthographicSize * Screen.width / Screen.height;
			var c = transform.position;
			// Camera rotation is ignored and the given z is kept as the world z, whereas Unity
			// treats z as a distance in front of the camera.
			return new Vector3(c.x + (p.x / Screen.width * 2 - 1) * halfWidth, c.y + (p.y / Screen.height * 2 - 1) * halfHeight, p.z);
		}
	}

	public class Rigidbody2D : Component {
		public bool simulated = true;
		public bool isKinematic;
		public float gravityScale = 1;
		public Vector2 velocity;
		public float angularVelocity;
		/// <summary>
		/// The torque is added straight to the angular velocity whatever the mode, whereas Unity
		/// divides it by the body's inertia.
		/// </summary>
		public void AddTorque(float torque, ForceMode2D mode) { angularVelocity += torque; }
	}

	public class Collision2D {
		public Collider2D collider;
		public Collider2D otherCollider;
	}

	public abstract class Collider2D : Component {
		public bool isTrigger;
		public Bounds bounds => new Bounds(transform.position, Extents());
		protected abstract Vector3 Extents();

		// Axis-aligned extents of a box of half-size (hx, hy) under the world scale and z turn.
		protected Vector3 Box(float hx, float hy) {
			var s = transform.lossyScale;
			double r = transform.rotation.eulerAngles.z * Math.PI / 180, c = Math.Abs(Math.Cos(r)), n = Math.Abs(Math.Sin(r));
			hx *= Math.Abs(s.x);
			hy *= Math.Abs(s.y);
			return new Vector3((float)(c * hx + n * hy), (float)(n * hx + c * hy));
		}
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;
		protected override Vector3 Extents() => Box(size.x / 2, size.y / 2);
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
		protected override Vector3 Extents() {
			var s = transform.lossyScale;
			var r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			// A circle is tested as its bounding square here, so two circles whose squares meet
			// only at the corners count as touching, which Unity's circle test would not.
			return new Vector3(r, r);
		}
	}

	public class EdgeCollider2D : Collider2D {
		public Vector2[] points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
		protected override Vector3 Extents() => Box(points.Max(p => Math.Abs(p.x)), points.Max(p => Math.Abs(p.y)));
	}

	// Prefabs and ScriptableObject data are JSON files; sprites and audio clips are blank placeholders.
	public static class Resources {
		static readonly string s_Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
		static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { IncludeFields = true, Converters = { new PrefabPath() } };

		public static T Load<T>(string path) where T : Object {
			if (!s_Loaded.TryGetValue(path, out var asset)) {
				var dir = Path.Combine(s_Root, Path.GetDirectoryName(path));
				var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
				if (file == null) return null;
				if (typeof(T) == typeof(GameObject)) asset = LoadPrefab(JsonDocument.Parse(File.ReadAllText(file)).RootElement);
				else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T))) asset = (Object)JsonSerializer.Deserialize(File.ReadAllText(file), typeof(T), s_Json);
				else asset = (Object)Activator.CreateInstance(typeof(T));
				asset.name = Path.GetFileName(path);
				s_Loaded[path] = asset;
			}
			return asset as T;
		}

		static GameObject LoadPrefab(JsonElement e) {
			var go = new GameObject(e.GetProperty("name").GetString(), false);
			if (e.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
			if (e.TryGetProperty("active", out var active)) go.m_Active = active.GetBoolean();
			if (e.TryGetProperty("components", out var components)) {
				foreach (var c in components.EnumerateArray()) {
					var type = typeof(Resources).Assembly.GetTypes().First(t => t.Name == c.GetProperty("type").GetString());
					go.Attach((Component)JsonSerializer.Deserialize(c.GetRawText(), type, s_Json));
				}
			}
			if (e.TryGetProperty("children", out var children)) {
				foreach (var child in children.EnumerateArray()) LoadPrefab(child).transform.parent = go.transform;
			}
			return go;
		}

		// A GameObject field in data names the path of a prefab.
		class PrefabPath : JsonConverter<GameObject> {
			public override GameObject Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) => Load<GameObject>(reader.GetString());
			public override void Write(Utf8JsonWriter writer, GameObject value, JsonSerializerOptions options) => throw new NotSupportedException();
		}
	}

	// The scene and its frame loop, driven by the start program.
	public static class Scene {
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly Vector2 s_Gravity = new Vector2(0, -9.81f);
		static HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

		public static IEnumerable<GameObject> Objects => s_Objects.Where(o => o.activeInHierarchy).ToList();
		static IEnumerable<MonoBehaviour> Behaviours => Objects.SelectMany(o => o.m_Components.OfType<MonoBehaviour>()).ToList();

		internal static void Call(MonoBehaviour behaviour, string method, params object[] args) {
			var m = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try {
				m?.Invoke(behaviour, args);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException);
			}
		}

		internal static void AwakeAll(GameObject root) {
			foreach (var b in root.GetComponentsInTree().OfType<MonoBehaviour>()) Call(b, "Awake");
		}

		static IEnumerable<Component> GetComponentsInTree(this GameObject go) =>
			go.m_Components.Concat(go.transform.m_Children.SelectMany(c => c.gameObject.GetComponentsInTree())).ToList();

		public static void Frame() {
			foreach (var b in Behaviours.Where(b => !b.m_Started)) {
				b.m_Started = true;
				Call(b, "Start");
			}
			foreach (var b in Behaviours) Call(b, "Update");
			// Physics steps once per frame, after every Update, whereas Unity runs its fixed
			// physics steps before the frame's Update calls.
			Physics(Time.deltaTime);
		}

		public static void Pause(bool pause) {
			foreach (var b in s_Objects.SelectMany(o => o.m_Components.OfType<MonoBehaviour>()).ToList()) Call(b, "OnApplicationPause", pause);
		}

		static Rigidbody2D MovingBody(GameObject go) {
			var body = go.GetComponent<Rigidbody2D>();
			return body != null && body.simulated && !body.isKinematic ? body : null;
		}

		static void Physics(float dt) {
			foreach (var go in Objects) {
				var body = MovingBody(go);
				if (body == null) continue;
				body.velocity += s_Gravity * (body.gravityScale * dt);
				go.transform.position += (Vector3)(body.velocity * dt);
				go.transform.Rotate(new Vector3(0, 0, body.angularVelocity * dt));
			}

			var colliders = Objects.SelectMany(o => o.m_Components.OfType<Collider2D>())
				.Where(c => c.GetComponent<Rigidbody2D>() == null || c.GetComponent<Rigidbody2D>().simulated).ToList();
			var touching = new HashSet<(Collider2D, Collider2D)>();
			var events = new List<(GameObject, string, object)>();
			// Overlap of world-axis-aligned bounds is the whole test here. Solid bodies are never
			// pushed apart, and only enter events are sent, whereas Unity also sends stay and exit
			// events.
			foreach (var a in colliders.Where(c => MovingBody(c.gameObject) != null)) {
				foreach (var b in colliders) {
					Bounds x = a.bounds, y = b.bounds;
					if (a.gameObject == b.gameObject || Math.Abs(x.center.x - y.center.x) > x.extents.x + y.extents.x ||
						Math.Abs(x.center.y - y.center.y) > x.extents.y + y.extents.y) continue;
					var pair = a.GetHashCode() < b.GetHashCode() ? (a, b) : (b, a);
					if (!touching.Add(pair) || s_Touching.Contains(pair)) continue;
					if (a.isTrigger || b.isTrigger) {
						events.Add((a.gameObject, "OnTriggerEnter2D", b));
						events.Add((b.gameObject, "OnTriggerEnter2D", a));
					} else {
						events.Add((a.gameObject, "OnCollisionEnter2D", new Collision2D { collider = b, otherCollider = a }));
						events.Add((b.gameObject, "OnCollisionEnter2D", new Collision2D { collider = a, otherCollider = b }));
					}
				}
			}
			s_Touching = touching;
			// As in the engine, the step's contacts are all found before any of their events is sent.
			foreach (var (go, method, arg) in events) Send(go, method, arg);
		}

		static void Send(GameObject go, string method, object arg) {
			foreach (var b in go.m_Components.OfType<MonoBehaviour>().ToList()) Call(b, method, arg);
		}
	}
}
