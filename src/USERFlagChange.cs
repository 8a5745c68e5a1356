/// <summary>
/// USERFlagChangeREQ.ucFlagType code of the challenge flag, the code 3 that ChallengeItem and
/// LobbyUser send raw (the option codes are in UserFlag).
/// </summary>
public enum USERFlagChange : byte
{
	Challenge = 3,
}
