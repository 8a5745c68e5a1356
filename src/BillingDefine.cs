/*
 * Builds the JSON request strings handed to a native billing layer and defines the key names used
 * in them. Each BillingParam subclass starts from an object holding only the action name, adds its
 * platform fields when they are non-empty, and serializes the result. A BillingPlugin then
 * delivers that string. The Google plugin looks up the current Unity activity once, at
 * construction, and forwards every request to that activity's iabUnityExtension method without
 * reading a reply.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using SimpleJSON;

#region StringKeys

/// <summary>
/// Key names for the JSON objects: the Google params write IAB keys, and the Apple purchase param
/// writes the IAP productId.
/// </summary>
public class BillingStringKeys
{
	public class Params
	{
		public static readonly string action = "action";
		public static readonly string result = "result";
	}
	
	public class IAB
	{
		public static readonly string publicKey = "publicKey";
	    public static readonly string skuIds = "skuIds";
		
		public static readonly string purchaseDetails = "purchaseDetails";
		public static readonly string skuDetails = "skuDetails";
		
		public static readonly string title = "title";
		public static readonly string price = "price";
		public static readonly string type = "type";
		public static readonly string description = "description";
		
	    public static readonly string price_amount_micros = "price_amount_micros";
	    public static readonly string price_currency_code = "price_currency_code";
		
		public static readonly string signature = "signature";
		
		public static readonly string purchase = "purchase";
		public static readonly string purchaseToken = "purchaseToken";
		
		public static readonly string packageName = "packageName";
		public static readonly string orderId = "orderId";
		public static readonly string purchaseTime = "purchaseTime";
		public static readonly string productId = "productId";
		public static readonly string extraData = "extraData";
		
		public static readonly string response = "response";
		public static readonly string message = "message";
	}
	
	public class IAP
	{
        public static readonly string productId = "productId";
		
		public static readonly string receiptType = "receiptType";
		public static readonly string receiptData = "receiptData";
		public static readonly string message = "message";
	}
}

#endregion

#region Action

// The names are sent as the "action" field and compared with the native reply.
public enum BillingAction
{
	Init,
	Purchase,
}

#endregion

#region Billing Param

/// <summary>
/// Base request. The subclass constructor fixes the action, and the base getParamString yields only
/// the action field.
/// </summary>
public class BillingParam
{
	protected BillingAction action;
	
	public BillingParam(BillingAction _action)
	{
		action = _action;
	}
	
	public BillingAction getAction()
	{
		return action;
	}
	
	// make json param
	protected JSONClass makeDefaultParam()
	{
		JSONClass data = new JSONClass();
		// Enum ToString gives the member name, so Purchase is written as the string Purchase, not
		// as its number.
		data[BillingStringKeys.Params.action] = action.ToString();
		return data;
	}
	
	public virtual string getParamString()
	{
		JSONClass data = makeDefaultParam();
		
		return data.ToString();
	}
}

public class BillingParamAppleInit : BillingParam
{
	public BillingParamAppleInit() : base(BillingAction.Init)
	{}
	
	public override string getParamString()
	{
		JSONClass data = makeDefaultParam();
		return data.ToString();
	}
}

public class BillingParamApplePurchase : BillingParam
{
	public string productId;
	
	public BillingParamApplePurchase(string _productId) : base(BillingAction.Purchase)
	{
		productId = _productId;
	}
	
	public override string getParamString()
	{
		JSONClass data = makeDefaultParam();
		
		// A null or empty product id is left out rather than written as an empty string, so the
		// request then carries only the action.
		if(productId != null && productId.Length > 0) {
			data[BillingStringKeys.IAP.productId] = productId;
		}
		
		return data.ToString();
	}
}

public class BillingParamGoogleInit : BillingParam
{
	public string publicKey;
	public List<string> ids;
	
	public BillingParamGoogleInit(string _publicKey, List<string> _ids) : base(BillingAction.Init)
	{
		publicKey = _publicKey;
		ids = _ids;
	}
	
	public override string getParamString()
	{
		JSONClass data = makeDefaultParam();
		
		// Each field is added only when present. For example, key k with ids a and b gives an
		// object with action Init, publicKey k and a skuIds array [a, b]. A null or empty list
		// leaves skuIds out entirely.
		if(publicKey != null && publicKey.Length > 0) {
			data[BillingStringKeys.IAB.publicKey] = publicKey;
		}
		
		if(ids != null && ids.Count > 0) {
			JSONArray jArr = new JSONArray();
			foreach(string item in ids) {
				jArr.Add(item);
			}
			data[BillingStringKeys.IAB.skuIds] = jArr;
		}
			
		return data.ToString();
	}
}

public class BillingParamGooglePurchase : BillingParam
{
	public string productId;
	public string extraData;
	
	public BillingParamGooglePurchase(string _productId, string _extraData) : base(BillingAction.Purchase)
	{
		productId = _productId;
		extraData = _extraData;
	}
	
	public override string getParamString()
	{
		JSONClass data = makeDefaultParam();
		
		// extraData is written only together with a non-empty productId; without one, the request
		// carries just the action.
		if(productId != null && productId.Length > 0) {
			data[BillingStringKeys.IAB.productId] = productId;
			data[BillingStringKeys.IAB.extraData] = extraData;
		}
			
		return data.ToString();
	}
}

#endregion

#region Billing Plugin

/// <summary>
/// Platform transport: request takes a built param and delivers its string form.
/// </summary>
public abstract class BillingPlugin : ScriptableObject
{
	public abstract void request(BillingParam param);
}

public class BillingPluginGoogle : BillingPlugin
{
	public AndroidJavaObject activity;
	
	public BillingPluginGoogle()
	{
        // 인앱빌링 초기화
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // Fetches the activity Unity is running in, which request later calls into, so this only
        // works in an Android player where UnityPlayer exists.
        activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
	}
	
	public override void request(BillingParam param)
	{
		// The serialized param is the single string argument of the activity's iabUnityExtension
		// method.
		activity.Call("iabUnityExtension", param.getParamString());
		
		// No return value
	}
}

#endregion
