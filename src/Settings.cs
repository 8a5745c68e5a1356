/*
 * Keeps typed settings in a static Hashtable that the static constructor loads from Settings.xml
 * in the persistent data folder. Setters, deletes and reads of missing keys change only memory and
 * raise a changed flag. Flush then rewrites the whole file with one element per entry, named after
 * the value's type and carrying key and val attributes. GetTypeValue turns those attributes back
 * into values on load.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Collections;

//문자열(sting) & 숫자(int/float) & 부울(bool) 중 하나의 타입을 입력하다.
public static class Settings
{
	private const string NODE_ROOT = "Settings";
	private const string NODE_BOOL = "System.Boolean";
	private const string NODE_INT = "System.Int32";
	private const string NODE_SINGLE = "System.Single";
	private const string NODE_STRING = "System.String";

	private static Hashtable settings_ = new Hashtable();
	private static bool settingsChanged_ = false;

	static private readonly string fileName; // 설정정보를 저장할 파일명

	static Settings ()
	{
		fileName = Application.persistentDataPath + "/Settings.xml";
		if (File.Exists (fileName)) {
			using (XmlReader reader = XmlReader.Create (fileName)){
				// Entries count only once the root element has started, so matching elements
				// before it are ignored.
				bool bSave=false;
				while (reader.Read ()) {
					if (!reader.IsStartElement ()) continue;
					switch (reader.Name) {
					case NODE_ROOT:
						bSave=true;
						break;
					case NODE_BOOL:
					case NODE_INT:
					case NODE_SINGLE:
					case NODE_STRING:
						// Elements without a key attribute are skipped, and val is converted by
						// GetTypeValue to the type named by the element.
						if (bSave==true && reader["key"]!=null) {
							settings_.Add(reader["key"] , GetTypeValue(reader.Name,reader["val"]));
						}
						break;
					}
				}
			}
		}
	}

	private static void Set<T> (string key, T value)
	{
		if (settings_.ContainsKey (key)) {
			// Setting an equal value returns early, so it does not by itself mark the table
			// changed.
			if (value.Equals ((T)settings_[key])) {
				return;
			} else {
				settings_[key] = value;
			}
		} else {
			settings_.Add (key, value);
		}
		settingsChanged_ = true;
	}

	/// <summary>
	/// Only called for absent keys, so Add never meets a duplicate here. Storing the default means
	/// a plain read can make the next Flush write the file.
	/// </summary>
	private static T Default<T> (string key, T value)
	{
		settings_.Add (key, value);
		settingsChanged_ = true;
		return value;
	}

	public static bool HasKey (string key)
	{
		return settings_.ContainsKey (key);
	}

	public static void SetString (string key, string value)
	{
		// null is stored as an empty string, which the getters and Flush can read.
		Set<string> (key, value ?? string.Empty);
	}

	public static void SetInt (string key, int value)
	{
		Set<int> (key, value);
	}

	public static void SetFloat (string key, float value)
	{
		Set<float> (key, value);
	}

	public static void SetBool (string key, bool value)
	{
		Set<bool> (key, value);
	}

	public static string GetString (string key, string defaultValue = "")
	{
		if (settings_.ContainsKey (key)) {return settings_[key].ToString();}

		return Default (key, defaultValue);
	}

	public static int GetInt (string key, int defaultValue = 0)
	{
		// The stored object is unboxed as int, so the key must hold an int, whereas GetString
		// works for any stored type through ToString.
		if (settings_.ContainsKey (key)) {return (int)settings_[key];}
		
		return Default (key, defaultValue);
	}

	public static float GetFloat (string key, float defaultValue = 0.0f)
	{
		if (settings_.ContainsKey (key)) {return (float)settings_[key];}
		
		return Default (key, defaultValue);
	}

	public static bool GetBool (string key, bool defaultValue = false)
	{
		if (settings_.ContainsKey (key)) {return (bool)settings_[key];}

		return Default (key, defaultValue);
	}

	public static void Delete (string key)
	{
		settings_.Remove (key);
		// The flag is raised even when the key was not present.
		settingsChanged_ = true;
	}

	public static void DeleteAll()
	{
		settings_.Clear ();
		settingsChanged_ = true;
	}

	public static void Flush ()
	{
		if (settingsChanged_ == true) {
			using (XmlWriter writer = XmlWriter.Create (fileName)) {
				writer.WriteStartDocument ();
				writer.WriteStartElement (NODE_ROOT);
				// SortedList copies the table and orders its string keys, so the file lists
				// entries by key.
				SortedList orderKeys = new SortedList(settings_);
				foreach (var key in orderKeys.Keys) {
					
					var value = settings_[key];
					string typeName = value.GetType().ToString();
					// Entries whose runtime type is not one of the four node names are left out of
					// the file.
					switch (typeName) {
						case NODE_BOOL:
						case NODE_INT:
						case NODE_SINGLE:
						case NODE_STRING:
							writer.WriteStartElement (typeName);
							writer.WriteAttributeString ("key", key.ToString ());
							writer.WriteAttributeString ("val", value.ToString () );						
							writer.WriteEndElement ();
						break;
					}
				}
				writer.WriteEndElement();
				writer.WriteEndDocument ();
			}
		}
	}

	public static object GetTypeValue(string typeName, string value)
	{
		switch (typeName)
		{
		case NODE_BOOL: return Convert.ToBoolean(value);
		case NODE_INT: return Convert.ToInt32(value);
		case NODE_SINGLE: return Convert.ToSingle(value);
		case NODE_STRING: return value.ToString();
		}

		// Any other type name gives null.
		return null;
	}
}
