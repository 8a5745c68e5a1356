/*
 * Keeps a local PNG cache of web images under the "th" folder. A URL maps to one flat file name,
 * and cached files are read back into textures. The coroutine overload fills a UITexture from the
 * cache, or else downloads the image, shows it and stores it.
 */
using UnityEngine;
using System.Collections;

public static class ImageLoader
{
	static string ConvertFilename(string url)
	{
		return url.ToLower().Replace("http://", "_").Replace("/", "_").Replace(".jpg", ".png");			
	}
	
	public static bool IsCached(string url, out Texture2D texture)
	{
		string filename = ConvertFilename(url);
		
		if(Util.IsFileExist("th/" + filename))
		{
			// The 4x4 size is only a starting size; LoadImage replaces it with the size of the
			// decoded image.
			texture = new Texture2D(4, 4);
			if(texture.LoadImage(Util.ReadFile("th", filename))) return true;
		}
		texture = null;
		return false;
	}
	
	public static void Save(string url, Texture2D texture)
	{
		string filename = ConvertFilename(url);
		Util.WriteFile("th", filename, texture.EncodeToPNG());
	}
	
	/// <summary>
	/// The image a finished download holds; null when the download failed or its data is no image.
	/// </summary>
	public static Texture2D Downloaded(WWW www)
	{
		Texture2D texture = new Texture2D(4, 4);
		if(string.IsNullOrEmpty(www.error) && texture.LoadImage(www.bytes)) return texture;
		Object.Destroy(texture);
		return null;
	}
	
	public static Texture2D LoadImage(string url)
	{
		string filename = ConvertFilename(url);
		
		if(Util.IsFileExist("th/" + filename))
		{
			Texture2D texture = new Texture2D(4, 4);
			if(texture.LoadImage(Util.ReadFile("th", filename)))
			{
				return texture;
			}
		}
		return null;
	}
	
	public static IEnumerator LoadImage(string url, UITexture ui)
	{
		string filename = ConvertFilename(url);
		
		if(Util.IsFileExist("th/" + filename))
		{
			Texture2D texture = new Texture2D(4, 4);
			if(texture.LoadImage(Util.ReadFile("th", filename)))
			{
				ui.mainTexture = texture;
				yield return new WaitForSeconds(0.2f);
				yield break;
			}
		}
		WWW www = new WWW(url);
		yield return www;
		// On download failure, or data that is not an image, nothing is shown and nothing is cached.
		Texture2D image = Downloaded(www);
		if(!image) yield break;
		ui.mainTexture = image;
		yield return new WaitForSeconds(0.5f);
		Util.WriteFile("th", filename, image.EncodeToPNG());
		yield return new WaitForSeconds(0.5f);
	}
}
