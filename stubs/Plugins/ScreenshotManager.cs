// Stand-in for the ScreenshotManager plug-in: writes the image to persistentDataPath/Gallery/<album>/<name>.<type>
// (recorded in Host.SavedPhotos) when the storage permission is granted, then raises OnScreenshotSaved with its path
// in a later frame (empty on failure).
using System;
using System.IO;
using Stubs;
using UnityEngine;

public static class ScreenshotManager
{
	public static event Action<string> OnScreenshotSaved;

	public static void SaveScreenshotFile(Texture2D texture, string fileName, string albumName, string fileType)
	{
		string path;
		try
		{
			if (!Host.StoragePermission) throw new UnauthorizedAccessException("the storage permission is denied");
			string folder = Path.Combine(Application.persistentDataPath, "Gallery", albumName);
			Directory.CreateDirectory(folder);
			path = Path.Combine(folder, fileName + "." + fileType);
			File.WriteAllBytes(path, texture.EncodeToPNG());
			Host.SavedPhotos.Add(path);
		}
		catch (Exception e)
		{
			Debug.LogError("Screenshot not saved: " + e.Message);
			path = "";
		}
		Host.Later(() => OnScreenshotSaved?.Invoke(path));
	}

	internal static void Reset()
	{
		OnScreenshotSaved = null;
	}
}
