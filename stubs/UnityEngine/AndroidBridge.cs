// Stands in for the game's Java activity behind Unity's Android bridge: the country request, the text log
// and Google billing (iabUnityExtension). Answers reach the MobileManager object by SendMessage on a later frame.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class AndroidBridge
	{
		/// <summary>Country code the activity reports (the player sets it from --country).</summary>
		public static string Country = "KR";

		internal const string PlayerClass = "com.unity3d.player.UnityPlayer";
		internal const string ActivityClass = "com.unity3d.player.UnityPlayerActivity";
		const string Receiver = "MobileManager";

		internal static void Call(string method, object[] args)
		{
			string arg = args != null && args.Length > 0 ? args[0] as string : null;
			switch (method)
			{
			case "LogInit": Debug.Log("[activity] log started"); break;
			case "Log": Debug.Log("[activity] " + arg); break;
			case "Request": Request(arg); break;
			case "iabUnityExtension": Billing(arg); break;
			default: throw new InvalidOperationException("java.lang.NoSuchMethodError: " + ActivityClass + "." + method);
			}
		}

		static void Request(string json)
		{
			string what = Text(JsonNode.Parse(json), "What");
			if (what == "CountryIso")
				Answer("Response", new JsonObject { ["What"] = what, ["Data"] = Country });
			else
				Debug.Log("[activity] unknown request: " + json);
		}

		static void Billing(string json)
		{
			JsonNode param = JsonNode.Parse(json);
			string action = Text(param, "action");
			JsonObject result;
			if (action == "Init")
			{
				result = new JsonObject { ["purchaseDetails"] = new JsonArray(), ["skuDetails"] = new JsonArray() };
				AnswerBilling("BillingResponseSuccess", action, result);
				return;
			}
			if (action != "Purchase")
			{
				AnswerBilling("BillingResponseError", action, Failure(5, "Unknown action"));
				return;
			}

			// No purchase is ever paid here.
			Debug.Log("Billing: purchase of " + Text(param, "productId") + " not paid");
			AnswerBilling("BillingResponseError", action, Failure(1, "Payment not completed"));
		}

		static JsonObject Failure(int response, string message)
		{
			return new JsonObject { ["response"] = response, ["message"] = message };
		}

		static void AnswerBilling(string method, string action, JsonObject result)
		{
			Answer(method, new JsonObject { ["action"] = action, ["result"] = result });
		}

		static string Text(JsonNode node, string key)
		{
			JsonNode value = node is JsonObject o ? o[key] : null;
			return value == null ? null : value.ToString();
		}

		static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// The activity answers as UnitySendMessage did: by object name and method, on a later frame.
		static void Answer(string method, JsonObject body)
		{
			string text = body.ToJsonString(Plain);
			Later(() =>
			{
				GameObject go = GameObject.Find(Receiver);
				if (go)
					go.SendMessage(method, text);
				else
					Debug.Log("SendMessage: object " + Receiver + " not found");
			});
		}

		static AndroidBridgeLoop loop_;
		static readonly List<KeyValuePair<int, Action>> pending_ = new List<KeyValuePair<int, Action>>();

		/// <summary>Runs a native answer on a later frame (Kakao uses it too).</summary>
		internal static void Later(Action answer)
		{
			if (!loop_)
			{
				// A loop destroyed by a reset takes its unanswered calls with it.
				if (loop_ is not null)
					pending_.Clear();
				GameObject go = new GameObject("AndroidBridge");
				Object.DontDestroyOnLoad(go);
				loop_ = go.AddComponent<AndroidBridgeLoop>();
			}
			pending_.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
		}

		// Answers the calls made before this frame, in the order they were made.
		internal static void RunDue()
		{
			for (int i = 0; i < pending_.Count; )
			{
				if (pending_[i].Key >= Time.frameCount) { ++i; continue; }
				Action answer = pending_[i].Value;
				pending_.RemoveAt(i);
				answer();
			}
		}
	}

	/// <summary>The hidden object whose Update delivers the native answers.</summary>
	public sealed class AndroidBridgeLoop : MonoBehaviour
	{
		void Update()
		{
			AndroidBridge.RunDue();
		}
	}
}
