// Stand-in for Unity's small value types: Color, ColorUtility, Rect, RectOffset, Pose, Matrix4x4, Hash128, Random.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white => new Color(1f, 1f, 1f, 1f);
		public static Color black => new Color(0f, 0f, 0f, 1f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);

		public static Color Lerp(Color x, Color y, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}
	}

	public static class ColorUtility
	{
		// "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" (Unity also knows colour names; the app passes hex only).
		public static bool TryParseHtmlString(string s, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(s) || s[0] != '#') return false;
			string h = s.Substring(1);
			if (h.Length == 3 || h.Length == 4)
			{
				string d = "";
				foreach (char c in h) d += new string(c, 2);
				h = d;
			}
			if (h.Length == 6) h += "ff";
			if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
			color = new Color((v >> 24) / 255f, ((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f);
			return true;
		}
	}

	[Serializable]
	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public class RectOffset
	{
		public int right { get; set; }
	}

	public struct Pose
	{
		public Vector3 position;
	}

	// Opaque: the app only passes it between the AR stand-ins.
	public struct Matrix4x4
	{
		internal Vector3 position;
	}

	public struct Hash128
	{
		ulong u0, u1;

		public static Hash128 Parse(string s)
		{
			Hash128 h = default;
			s = (s ?? "").PadRight(32, '0');
			ulong.TryParse(s.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h.u0);
			ulong.TryParse(s.Substring(16, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h.u1);
			return h;
		}

		public override string ToString() => u0.ToString("x16") + u1.ToString("x16");
		public static bool operator ==(Hash128 a, Hash128 b) => a.u0 == b.u0 && a.u1 == b.u1;
		public static bool operator !=(Hash128 a, Hash128 b) => !(a == b);
		public override bool Equals(object o) => o is Hash128 h && h == this;
		public override int GetHashCode() => HashCode.Combine(u0, u1);
	}

	public static class Random
	{
		/// <summary>
		/// The fixed seed 0 gives the same sequence on every run, while Unity seeds its generator
		/// with a different value at each start.
		/// </summary>
		internal static System.Random rng = new System.Random(0);

		// The maximum is excluded (and returned when min == max).
		public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
	}
}
