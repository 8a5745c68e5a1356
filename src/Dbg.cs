/// <summary>
/// Debug log; like GLog it prints only in builds with USE_LOG.
/// </summary>
public static class Dbg
{
	public static void Log(string msg)
	{
		GLog.Log("debug", msg);
	}
}
