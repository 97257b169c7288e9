// Stand-in for Unity's data side: PlayerPrefs (a JSON file under persistentDataPath), JsonUtility (Unity's
// field rules, written over System.Text.Json), Resources/TextAsset, and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Stubs;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		internal static void Load()
		{
			values.Clear();
			if (!File.Exists(FilePath)) return;
			try
			{
				using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath));
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
				{
					values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : p.Value.GetString();
				}
			}
			catch (Exception)
			{
				values.Clear();
			}
		}

		public static bool HasKey(string key) => values.ContainsKey(key);
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static void SetInt(string key, int value) => values[key] = value;
		public static string GetString(string key) => values.TryGetValue(key, out object v) && v is string s ? s : "";
		public static void SetString(string key, string value) => values[key] = value;

		/// <summary>
		/// In this stub changes reach the file only through Save, while Unity also writes them to
		/// disk when the application quits.
		/// </summary>
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
		}
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	// Public and [SerializeField] fields of [Serializable] types; lists and arrays; enums as numbers; no
	// dictionaries, properties or object references.
	public static class JsonUtility
	{
		static readonly object Skip = new object();
		static readonly JsonElement Empty = JsonDocument.Parse("{}").RootElement.Clone();

		public static string ToJson(object obj)
		{
			if (obj == null) return "";
			var ms = new MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				WriteObject(w, obj, 0);
			}
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrEmpty(json)) return default;
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(json);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message);
			}
			using (doc)
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				return (T)ReadObject(doc.RootElement, typeof(T), 0);
			}
		}

		static List<FieldInfo> Fields(Type type)
		{
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				var own = new List<FieldInfo>();
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Supported(f.FieldType, true)) own.Add(f);
				}
				list.InsertRange(0, own);
			}
			return list;
		}

		static Type ElementType(Type t) =>
			t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		static bool Supported(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			Type e = ElementType(t);
			if (e != null) return allowCollection && (!t.IsArray || t.GetArrayRank() == 1) && Supported(e, false);
			return !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && !t.IsPointer
				&& t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object Create(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			if (t == typeof(string)) return "";
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			if (obj is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
			w.WriteStartObject();
			if (depth <= 10)
			{
				foreach (FieldInfo f in Fields(obj.GetType()))
				{
					w.WritePropertyName(f.Name);
					WriteValue(w, f.GetValue(obj), f.FieldType, depth);
				}
			}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
		{
			Type e = ElementType(t);
			if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
			else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
			else if (t == typeof(float)) w.WriteNumberValue((float)v);
			else if (t == typeof(double)) w.WriteNumberValue((double)v);
			else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToDecimal(v));
			else if (e != null)
			{
				w.WriteStartArray();
				if (v != null)
				{
					foreach (object x in (IList)v) WriteValue(w, x, e, depth + 1);
				}
				w.WriteEndArray();
			}
			else WriteObject(w, v ?? Create(t), depth + 1);
		}

		static object ReadObject(JsonElement json, Type t, int depth)
		{
			object obj = Create(t);
			foreach (FieldInfo f in Fields(t))
			{
				if (json.TryGetProperty(f.Name, out JsonElement v))
				{
					object value = ReadValue(v, f.FieldType, depth);
					if (value != Skip) f.SetValue(obj, value);
				}
				else if (f.GetValue(obj) == null && f.FieldType != typeof(string) && depth < 10)
				{
					f.SetValue(obj, ReadValue(ElementType(f.FieldType) != null ? default : Empty, f.FieldType, depth));
				}
			}
			if (obj is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
			return obj;
		}

		static object ReadValue(JsonElement v, Type t, int depth)
		{
			try
			{
				Type e = ElementType(t);
				if (e != null)
				{
					var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
					if (v.ValueKind == JsonValueKind.Array)
					{
						foreach (JsonElement x in v.EnumerateArray())
						{
							object o = ReadValue(x, e, depth + 1);
							list.Add(o == Skip ? (e.IsValueType || e == typeof(string) ? Create(e) : ReadObject(Empty, e, depth + 1)) : o);
						}
					}
					if (!t.IsArray) return list;
					Array a = Array.CreateInstance(e, list.Count);
					list.CopyTo(a, 0);
					return a;
				}
				switch (v.ValueKind)
				{
					case JsonValueKind.String when t == typeof(string): return v.GetString();
					case JsonValueKind.True:
					case JsonValueKind.False: return t == typeof(bool) ? v.GetBoolean() : Skip;
					case JsonValueKind.Number when t.IsEnum: return Enum.ToObject(t, v.GetInt64());
					case JsonValueKind.Number when t.IsPrimitive:
						return v.TryGetInt64(out long l) ? Convert.ChangeType(l, t) : Convert.ChangeType(v.GetDouble(), t);
					case JsonValueKind.Object when !t.IsPrimitive && !t.IsEnum && t != typeof(string): return ReadObject(v, t, depth + 1);
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
			{
			}
			return Skip;
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; }
	}

	public static class Resources
	{
		// Text files under Host.ResourcesPath by path without extension, else a prefab the host registered.
		public static Object Load(string path)
		{
			string file = Path.Combine(Host.ResourcesPath, path);
			string dir = Path.GetDirectoryName(file), stem = Path.GetFileName(file);
			if (Directory.Exists(dir))
			{
				// Any extension loads as a TextAsset here, whereas Unity makes TextAssets only
				// from text-type files such as .txt, .json or .bytes.
				foreach (string f in Directory.GetFiles(dir, stem + ".*"))
				{
					if (Path.GetFileNameWithoutExtension(f) == stem) return new TextAsset(File.ReadAllText(f)) { name = stem };
				}
			}
			return Host.GetPrefab(path);
		}

	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type m_Type0, m_Type1;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// Both arguments are dropped here, while Unity's attribute keeps them as its componentMenu
		/// and componentOrder.
		/// </summary>
		public AddComponentMenu(string menuName, int order)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		/// <summary>
		/// min and max are dropped here, while Unity's RangeAttribute keeps them in its min and max
		/// fields.
		/// </summary>
		public RangeAttribute(float min, float max)
		{
		}
	}
}
