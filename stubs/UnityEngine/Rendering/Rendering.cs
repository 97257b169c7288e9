// Stand-in for Unity's renderers, materials and UI canvas types. Nothing is drawn: renderers hold their
// settings, a renderer's bounds are its transform's position +- lossyScale / 2 (there are no meshes), and a
// material is a colour plus a table of float properties.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 extents { get { return size * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public void Encapsulate(Bounds bounds)
		{
			Vector3 a = min, b = max, c = bounds.min, d = bounds.max;
			Vector3 lo = new Vector3(Mathf.Min(a.x, c.x), Mathf.Min(a.y, c.y), Mathf.Min(a.z, c.z));
			Vector3 hi = new Vector3(Mathf.Max(b.x, d.x), Mathf.Max(b.y, d.y), Mathf.Max(b.z, d.z));
			center = (lo + hi) * 0.5f;
			size = hi - lo;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		internal Renderer owner;

		public Color color { get; set; } = Color.white;

		public Material()
		{
		}

		public Material(Material source)
		{
			color = source.color;
			m_Floats = new Dictionary<string, float>(source.m_Floats);
		}

		public void SetFloat(string name, float value) { m_Floats[name] = value; }

		public float GetFloat(string name)
		{
			float value;
			return m_Floats.TryGetValue(name, out value) ? value : 0;
		}
	}

	public class Renderer : Component
	{
		Material m_Material;

		public bool enabled { get; set; } = true;

		// Each renderer has its own material: one it does not own yet (shared, or a prefab's) is copied first.
		public Material material
		{
			get
			{
				if (m_Material == null || m_Material.owner != this)
					m_Material = new Material(m_Material ?? new Material()) { owner = this };
				return m_Material;
			}
			set
			{
				m_Material = value;
				if (value != null && value.owner == null)
					value.owner = this;
			}
		}

		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];

		public float widthMultiplier { get; set; } = 1;

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, value); }
		}

		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
	}

	public sealed class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite();
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		// Runs the stand-in's layout pass (the content size fitters) at once.
		public static void ForceUpdateCanvases()
		{
			Stubs.Host.UpdateLayout();
		}
	}
}
