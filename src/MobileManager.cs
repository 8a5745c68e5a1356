/*
 * Connects the game to the Android side: Java activity calls, the Google billing plugin and
 * KakaoNativeExtension. Requests go out through Call or plugin requests, and replies come back as
 * JSON strings to the public Response and BillingResponse methods. Each pending callback is
 * stored, invoked at most once and then cleared, so a new request overwrites an unanswered one.
 * Instance finds or creates the tagged object, and Init must run before any Java call does
 * anything, since activity_ stays null until then.
 */
using UnityEngine;
using SimpleJSON;
using System;
using System.IO;

using System.Collections.Generic;

public class MobileManager : MonoBehaviour
{
	/// <summary>
	/// Current Unity activity; every Java call is skipped while this is null.
	/// </summary>
	AndroidJavaObject activity_;
	bool init = false;

	private System.Action<string> RecvCountryIso;

	#region Billing

	private BillingPlugin billingPlugin;

	private System.Action<JSONNode> onPurchaseSuccess;
	private System.Action<JSONNode> onPurchaseError;

	/// <summary>
	/// Formats the message and response code. Example: message "failed" with response 3 gives
	/// "failed (3)".
	/// </summary>
	public string GetPurchaseFailMessage(JSONNode json)
	{
		string message	= string.Empty;

		int response	= json[BillingStringKeys.IAB.response].AsInt;
		string errMassage = json[BillingStringKeys.IAB.message];

		message = string.Format("{0} ({1})", errMassage, response);

		return message;
	}

	public string GetPerchaseInfo(JSONNode json)
	{
		string info	= string.Empty;

		info = string.Format("signature:{0}",json[BillingStringKeys.IAB.signature]);

		return info;
	}

	#endregion

	#region Kakao
	public bool KakaoAuthorized { get; set; }

	public System.Action<bool> kakaoAuthorizedCallback_;
	public System.Action  kakaoTokenCallback_;

	/// <summary>
	/// Called when extension init completes; the authorization answer arrives in kakaoAuthorized.
	/// </summary>
	private void kakaoInitComplete()
	{
		KakaoNativeExtension.Instance.Authorized(kakaoAuthorized);
	}

	private void kakaoTokens()
	{
		if(null != kakaoTokenCallback_)
		{
			kakaoTokenCallback_();
			kakaoTokenCallback_ 	= null;
		}
		// 토큰 갱신받았을 때, 로그인 시도하지 않은상황에서 토큰 가져오는경우
		else if(KakaoNativeExtension.hasValidTokenCache())
		{
			KakaoAuthorized = true;
		}
	}

	/// <summary>
	/// Stores the state and fires any waiting callback once.
	/// </summary>
	private void kakaoAuthorized(bool authorized)
	{
		KakaoAuthorized = authorized;
		if (null != kakaoAuthorizedCallback_)
		{
			kakaoAuthorizedCallback_(authorized);
			kakaoAuthorizedCallback_	= null;
		}
	}

	private System.Action				onSendMessageSuccess;
	private System.Action<string,string>	onSendMessageFail;
	/// <summary>
	/// Only an exact empty templateId is rejected, with code "-1" and nothing sent; a second send
	/// before a reply replaces the stored callbacks.
	/// </summary>
	public void kakaoSendMessage(string templateId, string receiverId, Dictionary<string, string> metaInfo, string imagePath, System.Action onSuccess, System.Action<string,string> onFail)
	{
		if(templateId == string.Empty)
		{
			if(null != onFail) onFail("-1", "no templateId");
			return;
		}

		onSendMessageSuccess = onSuccess;
		onSendMessageFail = onFail;

		KakaoNativeExtension.Instance.SendLinkMessage(templateId
		                                              , receiverId
		                                              , imagePath
		                                              , null
		                                              , metaInfo
		                                              , kakaoSendMessageComplete
		                                              , kakaoSendMessageError
		                                              );
	}

	private void kakaoSendMessageComplete()
	{
		if(null != onSendMessageSuccess) onSendMessageSuccess();
		onSendMessageSuccess = null;
	}

	private void kakaoSendMessageError(string code, string message)
	{
		if(null != onSendMessageFail) onSendMessageFail(code, message);
		onSendMessageFail = null;
	}

	/// <summary>
	/// src is in a 480×800 layout. For aspect below 0.6, the base height grows to 480 / aspect and
	/// src.y shifts by half the extra. Example: 1080×2160 gives heightBase 960 and src.y + 80. The
	/// NGUI camera renders into a texture, the rectangle is cropped and scaled to width 280, saved
	/// as PNG, and its path is stored in BoastItem.imagePath_.
	/// </summary>
	public void captureScreenToImage(Rect src)
	{
		float aspect = (float)(Screen.width)/(float)(Screen.height);
		float widthBase = 480.0f;
		float heightBase = 800.0f;
		
		if(aspect < 0.6f)
		{
			heightBase = widthBase/aspect;
			src.y += (heightBase-800.0f) * 0.5f;
		}
		
		
		string fileName = "capture_for_image_message.png";
		var path = Application.persistentDataPath + "/" + fileName;
		
		Camera cam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		RenderTexture rt = new RenderTexture (Screen.width, Screen.height, 24);
		cam.targetTexture = rt;
		cam.Render ();
		
		cam.targetTexture = null;
		RenderTexture.active = rt;
		
		float x = Screen.width * (cam.rect.x + src.x * cam.rect.width / widthBase);
		// ReadPixels counts y from the bottom. Example: heightBase 800, src.y 100, height 200 and
		// screen height 1600 give (800 - 100 - 200) * 1600 / 800 = 1000.
		float y = (heightBase - src.y - src.height) * Screen.height / heightBase;
		
		int width = (int)(src.width * (Screen.width*cam.rect.width) / widthBase);
		int height = (int)(src.height * Screen.height / heightBase);
		
		Texture2D capture = new Texture2D (width, height, TextureFormat.RGB24, false);
		Rect cap = new Rect (x, y, width, height);
		capture.ReadPixels (cap, 0, 0);
		RenderTexture.active = null;
		Destroy (rt);
		
		// size
		int width2 = 280;
		// Keeps the aspect ratio; a 400×300 capture becomes 280×210.
		int height2 = (int)((float)width2 * (float)capture.height / (float)capture.width);
		
		Util.TextureScale(capture, width2, height2, true);
		
		
		byte[] bytes = capture.EncodeToPNG();
		Destroy (capture);
		File.WriteAllBytes(path, bytes);
		
		BoastItem.imagePath_ = path;
	}


	#endregion


	/// <summary>
	/// Runs once, keeps the object across scene loads and fetches the activity used by all later
	/// Java calls.
	/// </summary>
	public void Init()
	{
		if (init)
			return;

		DontDestroyOnLoad(this.gameObject);

		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		activity_ = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

		init = true;
	}

	void Start()
	{
		KakaoAuthorized = false;
		KakaoNativeExtension.Instance.Init(kakaoInitComplete, kakaoTokens);
	}

	/// <summary>
	/// ConditionalAttribute removes calls to this method unless TEXT_LOG is defined.
	/// </summary>
	[System.Diagnostics.Conditional("TEXT_LOG")]
	public void LogInit()
	{
		if(activity_ != null)
			activity_.Call("LogInit");
	}

	[System.Diagnostics.Conditional("TEXT_LOG")]
	public void Log(string msg)
	{
		if(activity_ != null)
			activity_.Call("Log", msg);
	}

	/// <summary>
	/// Logs a header, then the bytes as hex, 16 per line; 20 bytes give one full line and one line
	/// of 4.
	/// </summary>
	[System.Diagnostics.Conditional("TEXT_LOG")]
	public void Dump(byte svcId, byte msgId, ushort result, byte[] data)
	{
		if(activity_ != null)
		{
			string log = string.Format("sid:0x{0:X}, mid:0x{1:X}, result:{2}, length:{3}",
												svcId, msgId, result, data.Length);
			activity_.Call("Log", log);

			log = string.Empty;
			for(int i = 0 ; i < data.Length ; ++i)
			{
				log += data[i].ToString("X2") + " ";

				if((i+1) % 16 == 0)
				{
					activity_.Call("Log", log);
					log = string.Empty;
				}
			}

			if(log.Length > 0)
			{
				activity_.Call("Log", log);
			}
		}
	}
	
	/// <summary>
	/// Sends {"What": what} to the activity's Request method.
	/// </summary>
	void Request(string what)
	{
		JSONClass request		= new JSONClass();
		
		request["What"]		= what;
		
		if(activity_ != null)
			activity_.Call("Request", request.ToString());
	}
	
	public void Response(string param)
	{
		JSONNode response		= JSON.Parse(param);
		
		string what			= response["What"];
		
		// Only the CountryIso reply is handled; any other What is ignored.
		if(string.Equals(what, KeyString.CountryIso))
		{
			// 국가코드 받아온 경우
			string countryIso	= response["Data"];

			if(null != RecvCountryIso) RecvCountryIso(countryIso);
			RecvCountryIso = null;
		}
	}
	
	public void RequestCountryIso(System.Action<string> recvCountryIso)
	{
		RecvCountryIso		= recvCountryIso;
		
		Request(KeyString.CountryIso);
	}
	
	/// <summary>
	/// Creates the plugin only once but sends an init request with the license key and product ids
	/// on every call.
	/// </summary>
	public void BillingInit()
	{
		if (billingPlugin == null)
		{
			billingPlugin	= ScriptableObject.CreateInstance<BillingPluginGoogle>();
		}
		
		BillingParam param  = new BillingParamGoogleInit(Database.Inst.GoogleLicenseKey, Database.Inst.ProdIds);

		billingPlugin.request(param);
	}
	
	public void BillingPurchase(string prodId, System.Action<JSONNode> purchaseSuccess, System.Action<JSONNode> purchaseError)
	{
		// Without BillingInit, the purchase is dropped and neither callback fires.
		if(billingPlugin == null) return;

		onPurchaseSuccess		= purchaseSuccess;
		onPurchaseError			= purchaseError;
		
		billingPlugin.request(new BillingParamGooglePurchase(prodId, Network.Inst.GameID.ToString()));
	}
	
	public void BillingResponseSuccess(string param)
	{
		JSONNode json			= JSON.Parse(param);
		
		string action		= json[BillingStringKeys.Params.action];
		JSONNode result	= json[BillingStringKeys.Params.result];
		
		if(string.Equals(action, BillingAction.Init.ToString()))
		{
			// Init 시점에 호출됨
			
			if(result != null)
			{
				JSONArray purchaseDetails	= result[BillingStringKeys.IAB.purchaseDetails].AsArray;
				JSONArray skuDetails		= result[BillingStringKeys.IAB.skuDetails].AsArray;
				
				foreach(var each in purchaseDetails)
				{
				}
				foreach(var each in skuDetails)
				{
				}
				
			}
		}
		else if(string.Equals(action, BillingAction.Purchase.ToString()))
		{
			// 구매성공, 결제모듈 팝업에서 취소 or 성공 후 콜백
			
			
			if(null != onPurchaseSuccess) onPurchaseSuccess(result);
			onPurchaseSuccess		= null;
		}
	}
	
	public void BillingResponseError(string param)
	{
		JSONNode json			= JSON.Parse(param);
		
		string action		= json[BillingStringKeys.Params.action];
		JSONNode result	= json[BillingStringKeys.Params.result];
		
		if(string.Equals(action, BillingAction.Init.ToString()))
		{
			// 초기화 실패
			int response	= result[BillingStringKeys.IAB.response].AsInt;
			string errMassage = result[BillingStringKeys.IAB.message];
			
			string message	= string.Format("Billing {0} error - {1} ({2})", action, errMassage, response);
		}
		else if(string.Equals(action, BillingAction.Purchase.ToString()))
		{
			// 구매 실패
			if(null != onPurchaseError) onPurchaseError(result);
			onPurchaseError			= null;
		}
	}
	
	/// <summary>
	/// Key and request names for the JSON exchanged with the activity.
	/// </summary>
	class KeyString
	{
		public readonly static string What				= "What";
		public readonly static string Data				= "Data";
		
		public readonly static string CountryIso		= "CountryIso";
	}

	#region Member
	private static MobileManager instance_ = null;

	/// <summary>
	/// Looks up the object by tag, or creates it; setting the tag throws in Unity if
	/// "MobileManager" is not defined. A created instance still needs Init.
	/// </summary>
	public static MobileManager Instance
	{
		get
		{
			if (!instance_)
			{
				GameObject go = GameObject.FindGameObjectWithTag("MobileManager");
				if (go != null)
				{
					instance_ = go.GetComponent<MobileManager>();	
				}
				else
				{
					go = new GameObject("MobileManager");
					go.tag	= "MobileManager";
					instance_ = go.AddComponent<MobileManager>();
				}
			}
			
			return instance_;
		}
	}

	#endregion

	void OnApplicationQuit()
	{
		// Dropping the static reference makes the next Instance access search or create again.
		instance_ = null;
	}

}
