/*
 * Sorts log calls by tab. A tab that Util.Split cuts into more than one piece on "/" goes to the
 * switch listing the network tabs, and any other tab goes to the second switch; every case only
 * breaks. Calls exist just in builds that define USE_LOG.
 */
using UnityEngine;
using System.Diagnostics;
using System;
using System.Collections.Generic;

public static class LazyLog
{
	static Dictionary<string, int> lm;
	static Dictionary<string, int> ln;
	static Dictionary<string, int> lo;

	[Conditional("USE_LOG")]
	public static void Log(string tab, string msg)
	{
		string[] ss = Util.Split(tab, "/");
		if(ss.Length > 1)
		{
			switch(tab)
			{
			case "network/userinfo":
			case "network/buddy":
			case "network/weeklyrank":
			case "network/message":
			case "network/challenge":
			case "network/result":
			case "network/iResult":
			case "network/item":
				break;
			default:
				break;
			}
		}
		else
		{
			switch(tab)
			{
			default:
				break;
			}
		}
	}
	
	[Conditional("USE_LOG")]
	private static void inLog(string tab, string msg)
	{
		switch(tab)
		{
		default:
			break;
		}
	}
}
