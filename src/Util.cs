/*
 * Static helpers with no shared state. They cover file access under Application.persistentDataPath
 * with a fallback copy from Resources, plus recursive searches and edits over a Transform's
 * descendants. Also here are random reward ids, quote-aware splitting and colour parsing, time
 * formatting, NGUI sprite trimming, camera aspect fitting and texture resampling. The recursive
 * walks visit children in index order and never act on the object passed in itself.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class Util
{
	public static void SetAnimationTime (AnimationState state, float time)
	{
		// Speed is clip length over the wanted duration, so a 2 s clip with time 0.5 plays at
		// speed 4. A zero time is skipped since it would divide by zero, and the state is rewound
		// to its start.
		if (!state || time == 0.0f) return;
		state.speed = state.length / time;
		state.time = 0.0f;
	}
	

	public static bool IsFileExist(string pathFileName)
	{
		// The path is taken relative to the persistent data folder, joined with a slash.
		return File.Exists(Application.persistentDataPath + "/" + pathFileName);
	}

	public static void CopyFileFromResource(string dir, string fileName, string extName)
	{
		string fileNameFromResource = dir + "/" + fileName;
		// Resources.Load takes the path without extension, and when no TextAsset is found nothing
		// is written.
		TextAsset asset = Resources.Load(fileNameFromResource) as TextAsset;
		if (asset != null) {WriteFile(dir, fileName + "." + extName, asset.bytes);}
	}

	public static byte[] ReadTextFile(string dir, string fileName)
	{
		// On first read the .txt is copied out of Resources so later reads use the persistent
		// copy. If neither exists, ReadAllBytes throws.
		bool fileExist = IsFileExist(dir + "/" + fileName + ".txt");
		if (fileExist == false) {CopyFileFromResource(dir, fileName, "txt");}
		return File.ReadAllBytes(Application.persistentDataPath + "/" + dir + "/" + fileName + ".txt");
	}

	public static byte[] ReadFile(string dir, string fileName)
	{
		return File.ReadAllBytes(Application.persistentDataPath + "/" + dir + "/" + fileName);
	}
	

	public static void WriteFile(string dir, string fileName, byte[] bytes)
	{
		string dirPath = Application.persistentDataPath + "/" + dir;
		
		// The directory is created when missing, and an existing file is overwritten.
		if (!Directory.Exists(dirPath)) {
			Directory.CreateDirectory(dirPath);
		}
		
		File.WriteAllBytes(dirPath + "/" + fileName, bytes);
	}


	//=================================================================================================
	// Object....... Find 
	//=================================================================================================
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void PrintTime (string msg)
	{
		// The Conditional attribute removes calls to this method from builds where UNITY_EDITOR is
		// not defined.
		Debug.Log("[" + Time.realtimeSinceStartup + "] " + msg);
	}


	public static Transform Find (Transform obj, string name)
	{
		Transform b;
		for (int i=0; i<obj.childCount; i++) {
			b = obj.GetChild (i);
			if (b.name == name) {
				return b;
			}
			
			b = Find (b, name);
			if (b != null) {
				return b;
			}
		}
		return null;
	}
	
	public static GameObject Find (GameObject go, string name)
	{
		// Unity's bool conversion treats null and destroyed objects as false, and both give null.
		if (go) {
			Transform tr = Find (go.transform, name);
			if (tr) {
				return tr.gameObject;	
			}
		}
		return null;
	}
	
	
	private static void FindAll (Transform obj, string name, List<GameObject> list)
	{
		Transform b;
		for (int i=0; i<obj.childCount; i++) {
			b = obj.GetChild (i);
			// A match is still searched below, so matches nested inside matches are also
			// collected, in depth-first order.
			if (b.name == name) {
				list.Add (b.gameObject);
			}
			FindAll (b, name, list);
		}
	}
	
	
	public static  GameObject[] FindAll (GameObject go, string name)
	{
		List <GameObject> list = new List<GameObject>();
	
		if (go) {
			FindAll (go.transform, name, list);
		}
		return list.ToArray();
	}


	public static Transform FindWithTag (Transform obj, string tag)
	{
		Transform b;
		for (int i=0; i<obj.childCount; i++) {
			b = obj.GetChild (i);
			// Same walk as Find, but comparing tags instead of names.
			if (b.tag == tag) {
				return b;
			}
			
			b = FindWithTag (b, tag);
			if (b != null) {
				return b;
			}
		}
		return null;
	}


	public static GameObject FindWithTag (GameObject go, string tag)
	{
		if (go) {
			Transform tr = FindWithTag (go.transform, tag);
			if (tr) {
				return tr.gameObject;	
			}
		}
		return null;
	}


	public static void ParticleSizeScale (Transform effect, float scale)
	{
		for (int i=0; i<effect.childCount; i++) {
			Transform t = effect.GetChild (i);
			ParticleEmitter emit = t.particleEmitter;
			if (emit) {
				emit.minSize *= scale;
				emit.maxSize *= scale;
			}
			ParticleSizeScale (t, scale);
		}
	}


	public static void ParticleTimeScale (Transform effect, float scale)
	{
		for (int i=0; i<effect.childCount; i++) {
			Transform t = effect.GetChild (i);
			ParticleEmitter emit = t.particleEmitter;
			if (emit) {
				// Energy is the particle lifetime range, so a scale of 0.5 halves how long
				// particles live.
				emit.minEnergy *= scale;
				emit.maxEnergy *= scale;
			}
			ParticleTimeScale (t, scale);
		}
	}

	public static int GetRunBalloonID(string Name)
	{
		int result = 0;
		// Only 5% of calls can get a non-zero result, and then only for the two names matched
		// below; any other name gives 0.
		if(Random.Range(0f,1f) < 0.05f )
		{
			switch(Name)
			{
			case "Priring":
				int[] randIndex = new int[] { 1, 5};
				result = randIndex[Random.Range(0, randIndex.Length)];
				break;
			case "Kongyang":
				int[] randIndex2 = new int[] { 2, 4};
				result = randIndex2[Random.Range(0, randIndex2.Length)];
				break;
			}
		}
		return result;
	}
	
	public static int GetRunBalloonID()
	{
		int result = 0;
		// 5% of calls pick one of the five ids with equal chance, and the rest return 0.
		if(Random.Range(0f,1f) < 0.05f )
		{
			int[] randIndex = new int[] { 11, 12, 13, 14, 15};
			result = randIndex[Random.Range(0, randIndex.Length)];
		}
		return result;
	}
	
	public static int GetHitBalloonID(bool headShot)
	{
		// A head shot always gives 43, the id IsHeadShot tests for. Otherwise 20% of calls pick
		// one of six ids.
		if(headShot)
			return 43;
	
		int result = 0;
		if(Random.Range(0f,1f) < 0.2f )
		{
			int[] randIndex = new int[] { 3, 6, 7, 8, 9, 10};
			result = randIndex[Random.Range(0, randIndex.Length)];
		}
		return result;
	}

	public static bool IsHeadShot(int id)
	{
		return id == 43;
	}
	
	//=================================================================================================
	//  ...........
	//=================================================================================================

	public static string[] Split (string str, string del=" \t")
	{		
		// Splits on any character of del outside double quotes. Quotes toggle that mode and are
		// dropped, and tokens are trimmed with empty ones skipped. So a "b c"  d with the default
		// delimiters gives a, b c and d.
		List<string> args = new List<string>();
	
		string s;
		bool inQuote= false;	
		System.Text.StringBuilder sb= new System.Text.StringBuilder();		
		foreach (char ch in str) {			
			if (ch=='\"') {
				inQuote=!inQuote;
				continue;
			}	
			
			if (del.IndexOf(ch)>=0 && !inQuote) {
				s=sb.ToString().Trim();
				if (s.Length>0) {
					args.Add(s);				
				}						
				sb= new System.Text.StringBuilder();
				continue;
			}	
			
			sb.Append(ch);
		}
		
		// The text after the last delimiter becomes the final token.
		s=sb.ToString().Trim();
		if (s.Length>0) {
			args.Add(s);				
		}			

       
		return args.ToArray();
	}
	
	public static string MakeString(string prefix, string str)
	{
		// The string "0" counts as no value and yields an empty string instead of the prefix.
		if (str == "0") return string.Empty;
		return prefix + str;
	}

    public static System.DateTime Cp4Time(ulong CppTime)
    {
        // Adds CppTime seconds to the fixed base moment built here, so 3600 lands one hour after
        // it. The result has unspecified DateTimeKind.
        System.DateTime PreTime = new System.DateTime(1970, 1, 1, 9, 0, 0);
        PreTime = PreTime.AddSeconds(CppTime);
        return PreTime;
    }

	/// <summary>
	/// rgb 값을 unitycolor 로 변환
	/// </summary>
	public static Color Rgb (byte R, byte G, byte B, byte A=255)
	{
		// Each byte is divided by 255, so 128 becomes about 0.502 and 255 becomes 1.
		float r = R / 255f;
		float g = G / 255f;
		float b = B / 255f;
		float a = A / 255f;
		return new Color(r, g, b, a);
	}

	/// <summary>
	/// string rgb 값을 unitycolor 로 변환
	/// </summary>
	public static Color GetRgba(string str)
	{
		string[] strVal = Split(str, ",");
		// The largest part decides the scale, and the scan stops once it passes 1 since that
		// already picks byte mode.
		float MaxVal = 0f;
		foreach (string val in strVal) {
			if (MaxVal < float.Parse(val)) MaxVal = float.Parse(val);
			if (MaxVal > 1f) break;
		}
		
		// Above 1.05 the parts are read as bytes, so each must parse as an integer from 0 to 255.
		// Otherwise they are floats, e.g. 255,0,0 gives red and 1,0.5,0 gives r 1, g 0.5, b 0.
		if (MaxVal > 1.05f) {
			switch (strVal.Length) {
			case 1: return Rgb(byte.Parse(strVal[0]), byte.Parse(strVal[0]), byte.Parse(strVal[0]), 255);
			case 3: return Rgb(byte.Parse(strVal[0]), byte.Parse(strVal[1]), byte.Parse(strVal[2]), 255);
			case 4: return Rgb(byte.Parse(strVal[0]), byte.Parse(strVal[1]), byte.Parse(strVal[2]), byte.Parse(strVal[3]));
			}
		} else {
			switch (strVal.Length) {
			case 1: return new Color(float.Parse(strVal[0]), float.Parse(strVal[0]),  float.Parse(strVal[0]));
			case 3: return new Color(float.Parse(strVal[0]), float.Parse(strVal[1]),  float.Parse(strVal[2]));
			case 4: return new Color(float.Parse(strVal[0]), float.Parse(strVal[1]),  float.Parse(strVal[2]), float.Parse(strVal[3]));
			}
		}
		// A single part is used as grey for all three channels and three parts get alpha 1; any
		// other part count gives white.
		return Color.white;
	}

	public static Vector3 V3xy(float X, float Y, float Z=0.0f)
	{
		return new Vector3(X, Y, Z);
	}
		
	public static Vector2 V2xy(float X, float Y)
	{
		return new Vector2(X, Y);
	}

	/// <summary>
	/// 초를 시간형식으로 변환
	/// </summary>
	public static string Sec4MS(float Sec)
	{
		// Truncates to whole seconds and leaves minutes unbounded and unpadded, so 3725.9 gives
		// 62:05.
		int min = (int)(Sec/60);
		int sec = (int)(Sec%60);
		
		string DispMin = string.Format ("{0}",min);
		string DispSec = string.Format ("{0:00}",sec);
		
		return DispMin+":"+DispSec;
	}


	public static string Sec4MS(int Sec)
	{
		int min = Sec/60;
		int sec = Sec%60;
		
		string DispMin = string.Format ("{0}",min);
		string DispSec = string.Format ("{0:00}",sec);
		
		return DispMin+":"+DispSec;
	}


	public static string Sec4DHMS(float Sec)
	{
		// Splits into days, hours, minutes and seconds by successive remainders, so 90061 gives 1,
		// the day suffix and 01:01:01.
		int setSec = (int)Sec;
		int d = setSec /60/60/24;
		setSec = setSec % (60*60*24);
		int h = setSec /60/60;
		setSec = setSec % (60*60);
		int min = setSec/60;
		setSec = setSec % (60);
		
		string DispD = string.Format ("{0}",d);
		string DispH = string.Format ("{0:00}",h);
		string DispMin = string.Format ("{0:00}",min);
		string DispSec = string.Format ("{0:00}",setSec);
		
		return DispD + "일 " + DispH + ":" + DispMin +":"+DispSec;
	}

	/// <summary>
	/// 펫 초기 성장단계
	/// </summary>
    public static string PetGrade(uint i)
    {
        // Values 0 to 3 map to C, B, A and S, and anything else gives an empty string.
        switch (i)
        {
            case 0:
                return "C";
            case 1:
                return "B";
            case 2:
                return "A";
            case 3:
                return "S";
        }
        return string.Empty;
    }
	
	public static void CutSprite(UISprite sp, string str)
	{
		// The sprite is left unchanged if the atlas has no sprite by that name.
		if (sp.atlas.GetSprite(str) == null) return;
		
		// The _Mini entry is made once and stays in the atlas list, so later calls reuse it.
		if (sp.atlas.GetSprite(str + "_Mini") == null)
		{
			UISpriteData data = sp.atlas.GetSprite(str);
			UISpriteData newData = new UISpriteData();
			newData.name = str + "_Mini";
			newData.x = data.x;
			newData.y = data.y;
			newData.width = data.width;
			newData.height = data.height;
			
			// The copy moves y by 20 and shortens height by 40, e.g. y 100 and height 120 become y
			// 120 and height 80.
			newData.y = data.y + 20;
			newData.height = data.height - 40;
			sp.atlas.spriteList.Add(newData);
		}
		sp.spriteName = str + "_Mini";
	}

	public static int Rand(int max)
	{
		// The integer overload excludes max, so the result runs from 0 to max-1.
		return Random.Range(0, max);
	}
	
	public static void ChangeLayer (GameObject go, int layer)
	{
		GameObject newGo;
		int count = go.transform.childCount;
		// Only descendants get the new layer; go itself keeps its layer.
		for (int i=0; i<count; i++) {
			newGo = go.transform.GetChild (i).gameObject;
			newGo.layer = layer;
			ChangeLayer (newGo, layer);
		}
	}
	
	public static int GetTimeT()
	{
		// Seconds since 1970-01-01 counted from local DateTime.Now, not UTC, truncated to int.
		return (int)(System.DateTime.Now - new System.DateTime( 1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
	}

	public static int GetDateInt()
	{
		// An eight-digit year-month-day number, so later days compare greater.
		return int.Parse(System.DateTime.Now.ToString("yyyyMMdd"));
	}
	
	public static void AdjustCamera2D(Camera cam, float baseRatio)
	{
		float width = Screen.width;
		float height = Screen.height;
		float ratio = width / height;
		// Only a screen wider than baseRatio is changed, with the viewport narrowed and centred.
		// E.g. base 1.5 on a 2.0 screen gives padding 0.25, rect x 0.125, width 0.75 and
		// orthographic size 1.333.
		if (ratio > baseRatio) {
			float padding = 1f - baseRatio/ratio;
			cam.rect = new Rect(padding * 0.5f, 0, 1f - padding, 1);
			cam.orthographicSize = 1f * ratio/baseRatio;
		}		
	}
	
	
	public static void AdjustCamera3D(Camera cam, float baseRatio, float baseOrthoSize)
	{
		float width = Screen.width;
		float height = Screen.height;
		float ratio = width / height;
		// Wider screens get the same centred viewport with the base size. Narrower ones leave the
		// rect as it is and raise the orthographic size to keep the visible width, e.g. base 1.5
		// and size 5 on a 1.0 screen gives 7.5.
		if (ratio > baseRatio) {
			float padding = 1f - baseRatio / ratio;
			cam.rect = new Rect(padding * 0.5f, 0, 1f - padding, 1);
			if (cam.isOrthoGraphic) cam.orthographicSize = baseOrthoSize;
		} else {
			if (cam.isOrthoGraphic) cam.orthographicSize = baseOrthoSize * baseRatio / ratio;
		}
	}
	
	
	public static void TextureScale(Texture2D tex, int newWidth, int newHeight, bool useBilinear)
	{
		// GetPixels needs a readable texture; pixels are row-major, so a pixel's index is y times
		// width plus x.
		Color[] texColors = tex.GetPixels();
		Color[] newColors = new Color[newWidth * newHeight];
		
		// Bilinear steps by (width-1)/newWidth so xFloor+1 stays within the row, while nearest
		// uses width/newWidth, e.g. 4 to 2 pixels samples columns 0 and 2.
		float ratioX = 1.0f / ((float)newWidth / (tex.width-1));
		float ratioY = 1.0f / ((float)newHeight / (tex.height-1));
		
		if (useBilinear == false) {
			ratioX = (float)tex.width / newWidth;
			ratioY = (float)tex.height / newHeight;
		}
		
		int w = tex.width;
		int w2 = newWidth;
		
		if (useBilinear) {
			
			for (int y=0; y<newHeight; y++) {
				int yFloor = (int)Mathf.Floor(y * ratioY);
				int y1 = yFloor * w;
				int y2 = (yFloor+1) * w;
				int yw = y * w2;
				
				for (int x=0; x<w2; x++) {
					int xFloor = (int)Mathf.Floor (x * ratioX);
					// The fractional part weights the right neighbour, and rows y1 and y2 are then
					// blended by the vertical fraction.
					float xLerp = x * ratioX - xFloor;
					
					newColors[yw + x] = ColorLerpUnclamped(
						ColorLerpUnclamped(texColors[y1 + xFloor], texColors[y1 + xFloor + 1], xLerp), 
						ColorLerpUnclamped(texColors[y2 + xFloor], texColors[y2 + xFloor + 1], xLerp), 
						y * ratioY - yFloor);
				}
			}
		} else {
			for (int y=0; y<newHeight; y++) {
				int yw = (int)(ratioY * y) * w;
				int y1 = y * w2;
				
				for (int x=0; x<w2; x++) {
					newColors[y1 + x] = texColors[(int)(yw + ratioX * x)];
				}
			}
		}
		
		// Resize runs before SetPixels so the array length matches the new size, and Apply uploads
		// the result.
		tex.Resize(newWidth, newHeight);
		tex.SetPixels(newColors);
		tex.Apply();
	}
	
	static Color ColorLerpUnclamped (Color c1, Color c2, float value)
	{
		// The factor is not clamped, so values outside 0 to 1 extrapolate past either colour.
		return new Color(c1.r + (c2.r - c1.r)*value, c1.g + (c2.g - c1.g)*value, c1.b + (c2.b - c1.b)*value, c1.a + (c2.a - c1.a)*value);
	}
}
