// Stands in for the Kakao SDK's friend lists (friends who play and friends to invite), with the project's
// own look-ups and the invite time it keeps on each friend. KakaoNativeExtension.Friends fills it.
using System.Collections.Generic;

public class KakaoFriends
{
	public static KakaoFriends Instance { get; } = new KakaoFriends();

	public class Friend
	{
		public string userid = string.Empty;
		public string nickname = string.Empty;
		public string profileImageUrl = string.Empty;
		public bool messageBlocked;
		public bool supportedDevice = true;
		// Game state kept on the friend: until this realtimeSinceStartup the invite button stays off.
		public float tLastInviteTime;
	}

	public List<Friend> appFriends = new List<Friend>();
	public List<Friend> friends = new List<Friend>();

	public void clear()
	{
		appFriends.Clear();
		friends.Clear();
	}

	public Friend GetAppFriend(string userId)
	{
		return appFriends.Find(f => f.userid == userId);
	}

	public bool IsExist(string userId)
	{
		return GetAppFriend(userId) != null || friends.Exists(f => f.userid == userId);
	}

	public void RemoveAppFriend(Friend friend)
	{
		appFriends.Remove(friend);
	}

	/// <summary>The local user's or a friend's image address; empty when unknown.</summary>
	public string GetProfileImageUrl(string userId)
	{
		if (userId == KakaoLocalUser.Instance.userId && userId.Length > 0)
			return KakaoLocalUser.Instance.profileImageUrl;
		Friend friend = GetAppFriend(userId) ?? friends.Find(f => f.userid == userId);
		return friend == null ? string.Empty : friend.profileImageUrl;
	}

	// fields: friend|userId|nickname|app or invite|profileImageUrl|messageBlocked|supportedDevice.
	// A friend already listed keeps the invite time the game set on it.
	internal void Set(List<string[]> lines)
	{
		Dictionary<string, float> inviteTimes = new Dictionary<string, float>();
		foreach (Friend f in friends)
			inviteTimes[f.userid] = f.tLastInviteTime;
		clear();
		foreach (string[] fields in lines)
		{
			Friend friend = new Friend
			{
				userid = fields[1],
				nickname = fields[2],
				profileImageUrl = fields[4],
				messageBlocked = fields[5] == "true",
				supportedDevice = fields[6] == "true",
			};
			inviteTimes.TryGetValue(friend.userid, out friend.tLastInviteTime);
			(fields[3] == "app" ? appFriends : friends).Add(friend);
		}
	}
}
