// Stands in for the Kakao SDK's native extension: sign-in with a cached token, the local user, friends and
// link messages. The account comes from <data>/KakaoProfile.txt; answers arrive on a later frame, as the SDK's did.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class KakaoNativeExtension
{
	public static KakaoNativeExtension Instance { get; } = new KakaoNativeExtension();

	const string NotSignedIn = "-401", Blocked = "-403", UnknownReceiver = "-404";

	Action onTokens_;

	static string TokenPath { get { return Path.Combine(Host.DataPath, "KakaoToken.txt"); } }

	public static string getAccessToken()
	{
		return File.Exists(TokenPath) ? File.ReadAllText(TokenPath).Trim() : string.Empty;
	}

	public static bool hasValidTokenCache()
	{
		return getAccessToken().Length > 0;
	}

	/// <summary>Starts a session with no user loaded; onTokens runs whenever a sign-in stores a token.</summary>
	public void Init(Action onComplete, Action onTokens)
	{
		onTokens_ = onTokens;
		KakaoLocalUser.Instance.Clear();
		KakaoFriends.Instance.clear();
		Answer(onComplete);
	}

	public void Authorized(Action<bool> onResult)
	{
		AndroidBridge.Later(() => { if (onResult != null) onResult(hasValidTokenCache()); });
	}

	public void Login(Action onSuccess, Action<string, string> onError)
	{
		AndroidBridge.Later(() =>
		{
			if (Me() == null) { Fail(onError, NotSignedIn, "no Kakao account on this device"); return; }
			File.WriteAllText(TokenPath, Guid.NewGuid().ToString("N"));
			Debug.Log("Kakao: signed in");
			if (onSuccess != null) onSuccess();
			if (onTokens_ != null) onTokens_();
		});
	}

	public void LocalUser(Action onSuccess, Action<string, string> onError)
	{
		SignedIn(onSuccess, onError, () => KakaoLocalUser.Instance.Set(Me()));
	}

	public void Friends(Action onSuccess, Action<string, string> onError)
	{
		SignedIn(onSuccess, onError, () => KakaoFriends.Instance.Set(Profile().FindAll(f => f[0] == "friend")));
	}

	public void Logout(Action onSuccess, Action<string, string> onError)
	{
		AndroidBridge.Later(() => { SignOut(); Debug.Log("Kakao: signed out"); if (onSuccess != null) onSuccess(); });
	}

	public void Unregister(Action onSuccess, Action<string, string> onError)
	{
		SignedIn(onSuccess, onError, () => { SignOut(); Debug.Log("Kakao: app unregistered"); });
	}

	/// <summary>Writes the message to the log and reports it sent; messages reach only friends who accept them.</summary>
	public void SendLinkMessage(string templateId, string receiverId, string imagePath, string extra,
		Dictionary<string, string> metaInfo, Action onSuccess, Action<string, string> onError)
	{
		SignedIn(null, onError, () =>
		{
			string[] receiver = Profile().Find(f => f[0] == "friend" && f[1] == receiverId);
			if (receiver == null) { Fail(onError, UnknownReceiver, "not a friend: " + receiverId); return; }
			if (receiver[5] == "true") { Fail(onError, Blocked, "messages blocked by " + receiver[2]); return; }

			string meta = string.Empty;
			if (metaInfo != null)
				foreach (KeyValuePair<string, string> kv in metaInfo)
					meta += " " + kv.Key + "=" + kv.Value;
			Debug.Log("Kakao link message " + templateId + " to " + receiverId + " (" + receiver[2] + ")"
				+ (string.IsNullOrEmpty(imagePath) ? string.Empty : " image=" + imagePath) + meta);
			if (onSuccess != null) onSuccess();
		});
	}

	static void Answer(Action callback)
	{
		AndroidBridge.Later(() => { if (callback != null) callback(); });
	}

	static void Fail(Action<string, string> onError, string status, string message)
	{
		Debug.Log("Kakao error " + status + ": " + message);
		if (onError != null) onError(status, message);
	}

	// Runs work and then onSuccess on a later frame when a token is cached; fails otherwise.
	static void SignedIn(Action onSuccess, Action<string, string> onError, Action work)
	{
		AndroidBridge.Later(() =>
		{
			if (!hasValidTokenCache()) { Fail(onError, NotSignedIn, "not signed in"); return; }
			work();
			if (onSuccess != null) onSuccess();
		});
	}

	static void SignOut()
	{
		File.Delete(TokenPath);
		KakaoLocalUser.Instance.Clear();
		KakaoFriends.Instance.clear();
	}

	static string[] Me()
	{
		return Profile().Find(f => f[0] == "me");
	}

	// The profile file's lines split into fields; the shipped default is copied in when it is missing.
	static List<string[]> Profile()
	{
		string path = Path.Combine(Host.DataPath, "KakaoProfile.txt");
		if (!File.Exists(path))
		{
			Directory.CreateDirectory(Host.DataPath);
			File.Copy(Path.Combine(AppContext.BaseDirectory, "Kakao", "KakaoProfile.txt"), path);
		}

		List<string[]> lines = new List<string[]>();
		foreach (string line in File.ReadAllLines(path))
		{
			string text = line.Trim();
			if (text.Length == 0 || text.StartsWith("#"))
				continue;
			string[] fields = text.Split('|');
			for (int i = 0; i < fields.Length; ++i)
				fields[i] = fields[i].Trim();
			int need = fields[0] == "me" ? 6 : 7;
			if (fields.Length < need)
				throw new FormatException(path + ": too few fields in \"" + text + "\"");
			lines.Add(fields);
		}
		return lines;
	}
}
