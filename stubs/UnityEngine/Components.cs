// Part of the stand-in for the Unity engine: built-in components and assets, which keep state only.
using System;

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class Texture : Object { }

	public class RuntimeAnimatorController : Object { }

	public class Material : Object
	{
		internal Renderer owner;
		public Color color = Color.white;
		public Texture mainTexture;

		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool isPlaying;
		public int plays, oneShots;
		public AudioClip lastOneShot;

		/// <summary>
		/// isPlaying stays true after Play here; in Unity it turns false when the clip ends.
		/// </summary>
		public void Play()
		{
			plays++;
			isPlaying = true;
		}

		public void PlayOneShot(AudioClip clip)
		{
			lastOneShot = clip;
			oneShots++;
		}
	}

	// A clip of a host-set length; at its end it sends the host-set end message (the clip's animation event).
	public class Animation : Behaviour
	{
		public float length = 1f;
		public string endMessage;
		public bool loop, playAutomatically;
		public string lastPlayed;
		float elapsed;

		public bool isPlaying { get; private set; }

		public bool Play() { return Play(null); }

		public bool Play(string animation)
		{
			lastPlayed = animation;
			isPlaying = true;
			elapsed = 0;
			return true;
		}

		public void Stop() { isPlaying = false; }

		void Start()
		{
			if (playAutomatically && !isPlaying)
				Play();
		}

		void Update()
		{
			if (!isPlaying)
				return;
			elapsed += Time.deltaTime;
			if (elapsed + 1e-4f < length)
				return;
			if (loop)
				elapsed = 0;
			else
				isPlaying = false;
			if (endMessage != null)
				gameObject.SendMessage(endMessage);
		}
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public string state;

		public void Play(string stateName) { state = stateName; }
	}

	// Orthographic, looking along its transform's forward axis.
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0, 0, 1, 1);

		public static Camera main {
			get {
				foreach (GameObject go in Engine.objects)
					if (!go.destroyed && go.tag == "MainCamera" && go.activeInHierarchy) {
						Camera c = go.GetComponent<Camera>();
						if (c != null && c.enabled)
							return c;
					}
				return null;
			}
		}

		/// <summary>
		/// The viewport rect is ignored and the whole screen is used; Unity maps through the
		/// camera's pixel rect.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Quaternion r = transform.rotation;
			float half = Screen.height / 2f;
			Vector3 origin = transform.position
				+ r * Vector3.right * ((position.x - Screen.width / 2f) / half * orthographicSize)
				+ r * Vector3.up * ((position.y - half) / half * orthographicSize);
			return new Ray(origin, r * Vector3.forward);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Quaternion r = transform.rotation;
			Vector3 d = position - transform.position;
			float half = Screen.height / 2f;
			return new Vector3(Vector3.Dot(d, r * Vector3.right) / orthographicSize * half + Screen.width / 2f,
				Vector3.Dot(d, r * Vector3.up) / orthographicSize * half + half,
				Vector3.Dot(d, r * Vector3.forward));
		}
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
	}

	/// <summary>
	/// Nothing moves the body: velocity and useGravity are only stored, where Unity's physics step
	/// would move it.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool useGravity = true, isKinematic;
		public Vector3 velocity;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		public void MovePosition(Vector3 position) { this.position = position; }
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;

		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale)); } }
	}

	public class MeshCollider : Collider { }

	// Filled in by the host when it delivers OnCollisionEnter.
	public class Collision
	{
		public Vector3 relativeVelocity;
		public GameObject gameObject;
		public Collider collider;
	}

	public class Renderer : Component
	{
		Material shared;

		// Like the engine, the first read gives this renderer its own copy of the material.
		public Material material {
			get {
				if ((object)shared != null && !ReferenceEquals(shared.owner, this))
					shared = new Material(shared) { owner = this };
				return shared;
			}
			set { shared = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public static class Physics
	{
		// Axis-aligned boxes of enabled BoxColliders on active objects in the mask; the nearest hit.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			float best = maxDistance;
			bool hit = false;
			foreach (GameObject go in Engine.objects) {
				if (go.destroyed || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
					continue;
				foreach (Component c in go.components) {
					BoxCollider box = c as BoxCollider;
					float t;
					if (box != null && box.enabled && HitBox(ray, box.bounds, out t) && t <= best) {
						best = t;
						hit = true;
						// Only point is set; hitInfo's collider, distance and normal stay default,
						// unlike Unity, which fills them.
						hitInfo.point = ray.origin + ray.direction * t;
					}
				}
			}
			return hit;
		}

		static bool HitBox(Ray ray, Bounds b, out float t)
		{
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] c = { b.center.x, b.center.y, b.center.z }, e = { Math.Abs(b.size.x) / 2, Math.Abs(b.size.y) / 2, Math.Abs(b.size.z) / 2 };
			float near = 0, far = float.MaxValue;
			t = 0;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(d[i]) < 1e-8f) {
					if (Math.Abs(o[i] - c[i]) > e[i])
						return false;
					continue;
				}
				float t1 = (c[i] - e[i] - o[i]) / d[i], t2 = (c[i] + e[i] - o[i]) / d[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far)
					return false;
			}
			// A ray that starts inside a box hits it at distance 0 here, because near starts at 0;
			// Unity does not report colliders the ray starts inside.
			t = near;
			return true;
		}
	}
}
