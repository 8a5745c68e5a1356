/*
 * Logging front end whose public calls exist only in builds that define USE_LOG; the string-tab
 * Log and both Watch overloads write just the message text to Unity's console, and the extern
 * declarations bind entry points of the native GLog library.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

public class GLog
{
	[Conditional("USE_LOG")]
    [DllImport("GLog", EntryPoint = "LogU")]
    private static extern void LogU(string tab, string msg, string file, int line);

	/// <summary>
	/// Because of Conditional, a build without USE_LOG drops every call to these methods at the
	/// call site, argument expressions included, so building a message string costs nothing there.
	/// </summary>
	[Conditional("USE_LOG")]
    public static void Log(int tab, string msg, int skip = 2)
    {
		if(tab == 1 || tab == 23) return;
	}
	
	[Conditional("USE_LOG")]
	public static void Log(string tab, string msg, int skip = 1)
	{
		// Debug.Log formats nothing, so percent signs are written as they are.
		UnityEngine.Debug.Log(msg);
	}
	
	[Conditional("USE_LOG")]
    [DllImport("GLog", EntryPoint = "WatchU")]
    private static extern void WatchU(string tab, int id, string msg, string file, int line);

	[Conditional("USE_LOG")]
    public static void Watch(int tab, int id, string msg)
    {
        UnityEngine.Debug.Log(msg);
    }
	
	[Conditional("USE_LOG")]
    public static void Watch(string tab, int id, string msg)
    {
        UnityEngine.Debug.Log(msg);
    }
	
	[Conditional("USE_LOG")]
    [DllImport("GLog", EntryPoint = "DumpU")]
    private static extern void DumpU(string tab, string name, IntPtr buf, int bufLen, string file, int line);

	[Conditional("USE_LOG")]
    public static void Dump(int tab, string name, byte[] buf)
    {
	}
	
	[Conditional("USE_LOG")]
    public static void Dump(string tab, string name, byte[] buf)
    {
	}
}
