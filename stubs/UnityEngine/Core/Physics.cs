// Stand-in for Unity's camera and physics queries: a pinhole Camera on the Screen size, and raycasts against
// Sphere/Box colliders in world space (no physics engine). LayerMask names come from a fixed table.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Raycasts test each collider on live, non-asset objects in Engine's list whose layer is in
	/// the mask, and each collider solves its own shape in world space. Camera maps screen to
	/// viewport to a pinhole ray.
	/// </summary>
	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}

		public Vector3 origin { get; }
		public Vector3 direction { get; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "GlobeLocation" };
		int m_Mask;

		public static implicit operator int(LayerMask mask) => mask.m_Mask;

		public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}

	public class Collider : Component
	{
		// Distance along the ray to where it enters the collider; rays starting inside miss.
		internal virtual bool Intersect(Ray ray, out float distance)
		{
			distance = 0f;
			return false;
		}
	}

	/// <summary>
	/// There is no center here, unlike Unity's SphereCollider; the sphere always sits on the
	/// transform position.
	/// </summary>
	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;

		internal override bool Intersect(Ray ray, out float distance)
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			Vector3 oc = ray.origin - transform.position;
			float b = Vector3.Dot(oc, ray.direction), disc = b * b - (Vector3.Dot(oc, oc) - r * r);
			distance = disc < 0f ? -1f : -b - (float)Math.Sqrt(disc);
			return distance >= 0f;
		}
	}

	/// <summary>
	/// Unlike Unity's BoxCollider, there is no center or size; the box is always the unit cube
	/// around the transform.
	/// </summary>
	public class BoxCollider : Collider
	{
		internal override bool Intersect(Ray ray, out float distance)
		{
			// In local space the ray is o + d t with the same t as in world space.
			Vector3 lo = transform.InverseTransformPoint(ray.origin);
			Vector3 ld = transform.InverseTransformVector(ray.direction);
			float[] o = { lo.x, lo.y, lo.z }, d = { ld.x, ld.y, ld.z }, h = { 0.5f, 0.5f, 0.5f };
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-9f)
				{
					if (Math.Abs(o[i]) > h[i]) tmax = -1f;
					continue;
				}
				float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			distance = tmin;
			return tmax >= tmin && tmin >= 0f;
		}
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
			Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			bool any = false;
			foreach (RaycastHit h in Hits(ray, maxDistance, layerMask))
			{
				if (!any || h.distance < hitInfo.distance) hitInfo = h;
				any = true;
			}
			return any;
		}

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
		{
			int n = 0;
			foreach (RaycastHit h in Hits(ray, maxDistance, layerMask))
			{
				if (n < results.Length) results[n++] = h;
			}
			return n;
		}

		static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (GameObject go in Engine.objects)
			{
				if (go.destroyed || !go.activeInHierarchy || go.IsAsset || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Component c in go.components)
				{
					if (c is Collider col && col.Intersect(ray, out float d) && d <= maxDistance)
					{
						hits.Add(new RaycastHit { point = ray.origin + ray.direction * d, distance = d, collider = col });
					}
				}
			}
			return hits;
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.objects)
				{
					if (go.tag != "MainCamera" || !go.activeInHierarchy || go.destroyed || go.IsAsset) continue;
					foreach (Camera c in go.GetComponents<Camera>())
					{
						if (c.enabled) return c;
					}
				}
				return null;
			}
		}

		float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
		static float Aspect => (float)Screen.width / Screen.height;

		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);

		public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));

		/// <summary>
		/// The ray starts at the camera position rather than on the near clip plane as in Unity.
		/// </summary>
		public Ray ViewportPointToRay(Vector3 p)
		{
			var d = new Vector3((2f * p.x - 1f) * TanHalf * Aspect, (2f * p.y - 1f) * TanHalf, 1f);
			return new Ray(transform.position, transform.rotation * d);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float x = l.x / (l.z * TanHalf * Aspect), y = l.y / (l.z * TanHalf);
			return new Vector3((x + 1f) / 2f * Screen.width, (y + 1f) / 2f * Screen.height, l.z);
		}
	}
}
