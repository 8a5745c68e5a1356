/// <summary>
/// USERFlagChangeREQ.ucFlagType codes. The seed flag's code, 1, is sent raw (LobbyUser).
/// </summary>
public enum UserFlag : byte
{
	KakaoMessage = 2,
	Challenge = 3,
	Image = 4,
}
