using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// The program as the player starts it, with the server stand-in in this process: typed commands
/// go through the player's own Command, and frames run as fast as the server answers.
/// </summary>
public sealed class TestGame : IDisposable
{
	public const float FrameTime = 0.05f;

	public readonly GameServer Server;

	/// <param name="server">false: no server listens, as on a device without a connection</param>
	/// <param name="returning">keep the cached Kakao sign-in of an earlier test</param>
	/// <param name="seedLines">lines added to the server's seed</param>
	public TestGame(bool server = true, bool returning = false, string seedLines = null)
	{
		TestEnv.Init();
		if (!returning)
			File.Delete(Path.Combine(TestEnv.DataPath, "KakaoToken.txt"));
		Network.isNetwork = true;
		if (server)
		{
			string seed = seedLines == null ? null : Path.Combine(TestEnv.DataPath, "seed.txt");
			if (seed != null)
				File.WriteAllText(seed, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.txt")) + seedLines);
			Server = new GameServer(seed);
			Server.Start();
		}
		Program.Start("127.0.0.1", TestEnv.DataPath);
	}

	public void Dispose()
	{
		Host.Reset();
		if (Server != null)
			Server.Stop();
	}

	public void Frame()
	{
		Host.Frame(FrameTime);
		Thread.Sleep(1);	// lets the server's answers arrive between frames
	}

	public void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += FrameTime)
			Frame();
	}

	/// <summary>Runs frames until the condition holds; false when it never did within the game time given.</summary>
	public bool RunUntil(Func<bool> condition, float seconds = 60)
	{
		for (float t = 0; t < seconds; t += FrameTime)
		{
			if (condition())
				return true;
			Frame();
		}
		return condition();
	}

	/// <summary>A typed command, as the README lists them.</summary>
	public void Do(string command)
	{
		Program.Command(command);
		Frame();
	}

	public string Show()
	{
		return ScreenText.Show();
	}

	/// <summary>Whether an active object's path ends with the given one.</summary>
	public bool Has(string path)
	{
		return Host.AllObjects.Any(go => go.activeInHierarchy && ("/" + ScreenText.PathOf(go)).EndsWith("/" + path));
	}

	/// <summary>Touches the title until the condition holds, closing the popup that shows first (the day's notice unless told).</summary>
	public bool TouchTitle(Func<bool> until, string popupButton = "popupAnnounce/frame/btnBack")
	{
		return RunUntil(() => { Program.Command(Has(popupButton) ? "click " + popupButton : "click load/Title"); return until(); });
	}

	/// <summary>Waits for the object, then clicks it.</summary>
	public void Click(string path, float seconds = 60)
	{
		if (!RunUntil(() => Has(path), seconds))
			throw new TimeoutException("nothing at " + path + "\n" + Show());
		Do("click " + path);
	}
}
