using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in and Settings are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shared start for every test: one data folder per test run (Settings reads it once, on first
/// use), and a clean engine.
/// </summary>
public static class TestEnv
{
	public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

	static bool created_;

	public static void Init()
	{
		if (!created_)
		{
			if (Directory.Exists(DataPath))
				Directory.Delete(DataPath, true);
			Directory.CreateDirectory(DataPath);
			created_ = true;
		}
		Host.Reset();
		Host.DataPath = DataPath;
	}
}
