// The start: does the host's part of the engine. It registers the scene builders, points the game at
// the server and the data folder, loads the first scene and runs frames on the real clock while it
// takes typed commands (README: wait, click, drag, type, key, show, quit).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	const float FrameTime = 1.0f / 30.0f;

	public static int Main(string[] args)
	{
		string server = "127.0.0.1";
		string data = "data";
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
			case "--server": server = args[i + 1]; break;
			case "--data": data = args[i + 1]; break;
			case "--country": AndroidBridge.Country = args[i + 1]; break;
			default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		Start(server, data);

		var lines = new BlockingCollection<string>();
		var reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		var clock = Stopwatch.StartNew();
		double next = 0, waitUntil = 0;
		while (!Host.QuitRequested)
		{
			if (clock.Elapsed.TotalSeconds >= waitUntil)
			{
				if (lines.IsCompleted)
					break;
				string line;
				if (lines.TryTake(out line))
				{
					float seconds = Command(line);
					if (seconds < 0)
						break;
					waitUntil = clock.Elapsed.TotalSeconds + seconds;
				}
			}
			Host.Frame(FrameTime);
			next += FrameTime;
			double ahead = next - clock.Elapsed.TotalSeconds;
			if (ahead > 0)
				Thread.Sleep(TimeSpan.FromSeconds(ahead));
			else
				next = clock.Elapsed.TotalSeconds;
		}
		Host.Reset();
		return 0;
	}

	/// <summary>Sets the game up the way the device did and loads the first scene.</summary>
	public static void Start(string server, string data)
	{
		Directory.CreateDirectory(data);
		Host.DataPath = Path.GetFullPath(data);
		Network.IP = server;
		Scenes.Register();
		Application.LoadLevel(SceneMgr.LoadScene);
	}

	/// <summary>Runs one typed command; returns the seconds to wait before the next, or -1 to quit.</summary>
	public static float Command(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return 0;
		string rest = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
		case "wait":
			return float.Parse(rest, CultureInfo.InvariantCulture);
		case "quit":
			return -1;
		case "show":
			Console.Write(ScreenText.Show());
			break;
		case "key":
			if (rest.Trim() == "escape")
				Host.PressKey(KeyCode.Escape);
			else
				Console.WriteLine("unknown key " + rest);
			break;
		case "click":
			{
				GameObject go = ScreenText.Find(rest.Trim());
				if (go)
					UICamera.SimulateClick(go);
				break;
			}
		case "drag":
			{
				string[] parts = rest.Trim().Split(' ');
				GameObject go = parts.Length == 3 ? ScreenText.Find(parts[0]) : null;
				if (go)
					UICamera.SimulateDrag(go, new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture),
						float.Parse(parts[2], CultureInfo.InvariantCulture)));
				else if (parts.Length != 3)
					Console.WriteLine("drag PATH DX DY");
				break;
			}
		case "type":
			{
				string[] parts = rest.Trim().Split(new[] { ' ' }, 2);
				GameObject go = ScreenText.Find(parts[0]);
				UIInput input = go ? go.GetComponent<UIInput>() : null;
				if (input)
					input.value = parts.Length > 1 ? parts[1] : "";
				else if (go)
					Console.WriteLine("no input at " + parts[0]);
				break;
			}
		default:
			Console.WriteLine("unknown command " + words[0]);
			break;
		}
		return 0;
	}
}
