/// <summary>
/// Codes RankItem sends and compares. UpdateImageAccept is the photo flag (1: the player's own
/// photo is shown, as Database compares it); eMatchType is USERGameStartREQ.ucGameType, where a
/// challenge is 1 wherever else one is built.
/// </summary>
public class GameMgr
{
	public enum UpdateImageAccept : byte { Accept = 1 }
	public enum eMatchType : byte { Match = 1 }
}
