/// <summary>
/// USERFlagChangeREQ.ucFlagType codes of the option switches. The other codes are sent raw:
/// 1 the seed flag (LobbyUser), 3 the challenge flag (USERFlagChange).
/// </summary>
public enum UserFlag : byte
{
	KakaoMessage = 2,
	Image = 4,
}
