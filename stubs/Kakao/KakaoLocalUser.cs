// Stands in for the Kakao SDK's signed-in user record; KakaoNativeExtension.LocalUser fills it from the
// profile file, sign-out empties it.
public class KakaoLocalUser
{
	public static KakaoLocalUser Instance { get; } = new KakaoLocalUser();

	public string userId = string.Empty;
	public string nickName = string.Empty;
	public string profileImageUrl = string.Empty;
	public string hashedTalkUserId = string.Empty;
	public bool messageBlocked;

	// fields: me|userId|nickname|profileImageUrl|hashedTalkUserId|messageBlocked
	internal void Set(string[] fields)
	{
		userId = fields[1];
		nickName = fields[2];
		profileImageUrl = fields[3];
		hashedTalkUserId = fields[4];
		messageBlocked = fields[5] == "true";
	}

	internal void Clear()
	{
		userId = nickName = profileImageUrl = hashedTalkUserId = string.Empty;
		messageBlocked = false;
	}
}
