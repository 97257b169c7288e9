// Stand-in for Unity's AssetBundle API. A bundle file here is a UTF-8 JSON document of the stand-in's own:
//   {"name":"artefacts/globe","assets":[ASSET,...]}, ASSET one of
//   {"name":"globe","type":"GameObject","prefab":"artefacts/globe"}      the prefab the host registered at that path
//   {"name":"thumbnail_globe","type":"Texture2D","width":64,"height":64} a blank texture
//   {"name":"x","type":"TextAsset","text":"..."}
//   {"name":"AssetBundleManifest","type":"AssetBundleManifest","bundles":[{"name":"artefacts/globe","hash":"<32 hex>"}]}
// Asset names match case-insensitively; a missing or malformed file loads as a null bundle. Async requests are
// done in Host.TickUI, so never within the call that made them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();

		Dictionary<string, JsonElement> m_Entries = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static AssetBundle LoadFromFile(string path)
		{
			try
			{
				JsonElement root = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
				AssetBundle bundle = new AssetBundle();
				bundle.name = root.GetProperty("name").GetString();
				foreach (JsonElement asset in root.GetProperty("assets").EnumerateArray())
					bundle.m_Entries[asset.GetProperty("name").GetString()] = asset;
				return bundle;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
			s_Pending.Add(request);
			return request;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		// Null when there is no such asset or it is not of the type asked for.
		public Object LoadAsset(string name, Type type)
		{
			Object asset;
			JsonElement entry;
			if (!m_Loaded.TryGetValue(name, out asset) && m_Entries.TryGetValue(name, out entry))
				asset = m_Loaded[name] = Create(entry);
			return asset != null && type.IsInstanceOfType(asset) ? asset : null;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest { asset = LoadAsset(name, type) };
			s_Pending.Add(request);
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			m_Entries.Clear();
			m_Loaded.Clear();
		}

		Object Create(JsonElement e)
		{
			Object asset;
			switch (e.GetProperty("type").GetString())
			{
				case "GameObject":
					return Stubs.Host.GetPrefab(e.GetProperty("prefab").GetString());
				case "Texture2D":
					asset = new Texture2D(e.GetProperty("width").GetInt32(), e.GetProperty("height").GetInt32());
					break;
				case "TextAsset":
					asset = new TextAsset(e.GetProperty("text").GetString());
					break;
				case "AssetBundleManifest":
					AssetBundleManifest manifest = new AssetBundleManifest { m_Bundle = name };
					foreach (JsonElement b in e.GetProperty("bundles").EnumerateArray())
						manifest.m_Hashes[b.GetProperty("name").GetString()] = b.GetProperty("hash").GetString();
					asset = manifest;
					break;
				default:
					return null;
			}
			asset.name = e.GetProperty("name").GetString();
			return asset;
		}
	}

	public class AssetBundleManifest : Object
	{
		internal readonly Dictionary<string, string> m_Hashes = new Dictionary<string, string>();
		internal string m_Bundle;

		// Every listed bundle but the manifest's own.
		public string[] GetAllAssetBundles()
		{
			List<string> names = new List<string>();
			foreach (string n in m_Hashes.Keys)
				if (n != m_Bundle)
					names.Add(n);
			return names.ToArray();
		}

		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			string hash;
			return m_Hashes.TryGetValue(assetBundleName, out hash) ? Hash128.Parse(hash) : default(Hash128);
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
