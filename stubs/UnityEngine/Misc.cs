// Stand-in of the Unity engine: Application (scene loading, data path, URL, quit), Screen, Input, Debug,
// LayerMask, WWW (local files only, no network), Network.player and the small enums.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath { get { return Host.DataPath; } }
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>Clears the scene (all but DontDestroyOnLoad objects) and builds the registered scene, at the end of the frame.</summary>
		public static void LoadLevel(string name) { Host.Load(name, false); }

		/// <summary>Builds the scene without clearing, at the end of the frame; the operation is then done.</summary>
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Host.Load(name, true); }

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Host.RequestQuit();
		}
	}

	public static class Screen
	{
		public static int width { get { return 480; } }
		public static int height { get { return 800; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		/// <summary>True during the frame after Host.PressKey(key).</summary>
		public static bool GetKeyDown(KeyCode key) { return Host.keysDown.Contains(key); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "NGUI", "Effect3D" };

		/// <summary>The layer number of a name in the stand-in's fixed layer table; -1 if unknown.</summary>
		public static int NameToLayer(string layerName)
		{
			return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
		}
	}

	/// <summary>A download: file:// URLs and local paths are read from disk; anything else fails (no network).</summary>
	public sealed class WWW
	{
		public bool isDone { get { return true; } }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
		Texture2D texture_;

		public WWW(string url)
		{
			string path = url != null && url.StartsWith("file://") ? url.Substring(7) : url;
			try
			{
				if (url != null && (url.StartsWith("file://") || (!url.Contains("://") && File.Exists(path))))
					bytes = File.ReadAllBytes(path);
				else
					error = "Couldn't resolve host (no network in the stand-in): " + url;
			}
			catch (Exception e) { error = e.Message; }
		}

		/// <summary>The downloaded image; null when the download failed.</summary>
		public Texture2D texture
		{
			get
			{
				if (error != null) return null;
				if (texture_ == null)
				{
					texture_ = new Texture2D(2, 2);
					texture_.LoadImage(bytes);
				}
				return texture_;
			}
		}
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}

	public struct NetworkPlayer
	{
		public string ipAddress { get { return "127.0.0.1"; } }
	}

	public class TrackedReference
	{
		public static implicit operator bool(TrackedReference r) { return !ReferenceEquals(r, null); }
	}

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
}
