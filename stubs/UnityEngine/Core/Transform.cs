// Stand-in for Unity's Transform and RectTransform: a real hierarchy with world/local composition of
// position, rotation and scale. RectTransform keeps its rect fields but has no layout engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform()
		{
		}

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent => m_Parent;
		public Transform root => m_Parent != null ? m_Parent.root : this;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public Vector3 position
		{
			get => m_Parent != null ? m_Parent.TransformPoint(localPosition) : localPosition;
			set => localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
		}

		public Quaternion rotation
		{
			get => m_Parent != null ? m_Parent.rotation * localRotation : localRotation;
			set => localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
		}

		/// <summary>
		/// Scales are multiplied axis by axis, ignoring any rotation between levels; Unity takes
		/// lossyScale from the world matrix, so a rotated child under an unevenly scaled parent
		/// gets a different value there.
		/// </summary>
		public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, localScale) : localScale;
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
			return m_Parent != null ? m_Parent.TransformPoint(v) : v;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			return Vector3.Divide(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
		}

		public Vector3 InverseTransformVector(Vector3 v)
		{
			if (m_Parent != null) v = m_Parent.InverseTransformVector(v);
			return Vector3.Divide(Quaternion.Inverse(localRotation) * v, localScale);
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == null) p = null; // a destroyed parent counts as none
			if (ReferenceEquals(p, m_Parent)) return;
			bool was = gameObject.Live;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			Detach();
			if (p != null) Attach(p);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				localScale = p != null ? Vector3.Divide(ws, p.lossyScale) : ws;
			}
			Engine.ActivationChanged(gameObject, was);
		}

		internal void Attach(Transform p)
		{
			m_Parent = p;
			p.children.Add(this);
		}

		internal void Detach()
		{
			m_Parent?.children.Remove(this);
			m_Parent = null;
		}

		internal virtual void CopyFrom(Transform t)
		{
			localPosition = t.localPosition;
			localRotation = t.localRotation;
			localScale = t.localScale;
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal,
			Vertical
		}

		internal RectTransform()
		{
		}

		// The anchors sit at the parent's centre and the pivot at the rect's centre.
		public Vector2 sizeDelta { get; set; }

		public Vector2 anchoredPosition
		{
			get => new Vector2(localPosition.x, localPosition.y);
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - sizeDelta * 0.5f;
			set => SetOffsets(value, offsetMax);
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + sizeDelta * 0.5f;
			set => SetOffsets(offsetMin, value);
		}

		void SetOffsets(Vector2 min, Vector2 max)
		{
			sizeDelta = max - min;
			anchoredPosition = (min + max) * 0.5f;
		}

		public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

		public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
			sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);

		internal override void CopyFrom(Transform t)
		{
			base.CopyFrom(t);
			sizeDelta = ((RectTransform)t).sizeDelta;
		}
	}
}
