using System.Collections.Generic;

/// <summary>
/// Remembers the users (game id) whose cached data is kept after their message is removed.
/// </summary>
public class CacheSystem
{
	static CacheSystem s_Inst = null;
	public static CacheSystem Inst
	{
		get
		{
			if (s_Inst == null)
				s_Inst = new CacheSystem();
			return s_Inst;
		}
	}

	HashSet<uint> reserved_ = new HashSet<uint>();

	public void ReservUserCube(uint gameId)
	{
		reserved_.Add(gameId);
	}
}
