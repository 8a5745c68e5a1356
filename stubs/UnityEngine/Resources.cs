// Stand-in of the Unity engine: Resources.Load from the Resources folder by file type, with the stand-in's own
// plain prefab text format (one line per object: "<path> | inactive | tag=.. | Type key=value; key=value").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] Exts = { ".prefab", ".txt", ".bytes", ".png", ".jpg", ".wav", ".ogg", ".mp3", ".anim", ".ttf", ".mat" };
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static void ClearCache() { cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>Resources/&lt;path&gt;.&lt;ext&gt; as an asset of the type (a prefab gives its root or the root's component); null if none.</summary>
		public static Object Load(string path, Type type)
		{
			foreach (string ext in Exts)
			{
				string file = Locate(path + ext);
				if (file == null) continue;
				if (!cache.TryGetValue(file, out Object asset) || !asset)
				{
					asset = Read(file, ext);
					cache[file] = asset;
				}
				if (type.IsInstanceOfType(asset)) return asset;
				if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
				{
					Component c = go.GetComponent(type);
					if (c) return c;
				}
			}
			return null;
		}

		// The file under ResourcesPath, matching case-insensitively when the exact name is missing.
		static string Locate(string relative)
		{
			string root = Host.ResourcesPath;
			string exact = Path.Combine(root, relative);
			if (File.Exists(exact)) return exact;
			string dir = root;
			string[] parts = relative.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				if (!Directory.Exists(dir)) return null;
				bool last = i == parts.Length - 1;
				string found = null;
				foreach (string e in last ? Directory.GetFiles(dir) : Directory.GetDirectories(dir))
					if (string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase)) { found = e; break; }
				if (found == null) return null;
				dir = found;
			}
			return dir;
		}

		static Object Read(string file, string ext)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset;
			switch (ext)
			{
				case ".prefab": return Prefab.Parse(file);
				case ".txt":
				case ".bytes": asset = new TextAsset(File.ReadAllBytes(file)); break;
				case ".png":
				case ".jpg":
					var tex = new Texture2D(2, 2);
					if (!tex.LoadImage(File.ReadAllBytes(file))) tex = new Texture2D(2, 2);
					asset = tex;
					break;
				case ".wav":
				case ".ogg":
				// Each audio file gives an empty AudioClip with no samples, whatever the file
				// holds, unlike Unity, which loads the clip's audio data from the asset.
				case ".mp3": asset = new AudioClip(); break;
				case ".anim": asset = new AnimationClip { length = ReadLength(file) }; break;
				// A .ttf gives a new empty Font and never reads the file, unlike Unity, which
				// loads the font's glyph data.
				case ".ttf": asset = new Font(); break;
				// Only .mat reaches this branch, and it gives a Material with a null shader and
				// none of the file's settings, unlike Unity, which loads the material with its
				// saved shader and properties.
				default: asset = new Material((Shader)null); break;
			}
			asset.name = name;
			return asset;
		}

		// A blank clip is 0 long; "length=<seconds>" in the file sets it.
		static float ReadLength(string file)
		{
			foreach (string line in File.ReadAllLines(file))
				if (line.StartsWith("length=")) return float.Parse(line.Substring(7), CultureInfo.InvariantCulture);
			return 0f;
		}
	}

	/// <summary>The plain prefab text format (see notes/COMMON.md, contract 2).</summary>
	static class Prefab
	{
		static Dictionary<string, Type> types;

		public static GameObject Parse(string file)
		{
			var objects = new Dictionary<string, GameObject>();
			var refs = new List<(object target, MemberInfo member, Type type, string value, int line)>();
			GameObject root = null;
			string[] lines = File.ReadAllLines(file, Encoding.UTF8);
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].Trim();
				if (line.Length == 0 || line[0] == '#') continue;
				string[] items = line.Split(new[] { " | " }, StringSplitOptions.None);
				string path = items[0].Trim();
				try
				{
					GameObject go;
					if (root == null)
					{
						if (path.Contains("/")) throw new FormatException("the first line must be the root object");
						go = root = new GameObject(path, true);
						objects[path] = go;
					}
					else go = Get(objects, root, path);
					for (int i = 1; i < items.Length; i++)
						Item(go, items[i].Trim(), refs, n + 1);
				}
				catch (Exception e) when (!(e is InvalidDataException))
				{
					throw new InvalidDataException(file + ":" + (n + 1) + ": " + e.Message, e);
				}
			}
			if (root == null) throw new InvalidDataException(file + ": empty prefab");
			foreach (var r in refs)
			{
				object v = Reference(objects, root, r.type, r.value);
				if (v == null) throw new InvalidDataException(file + ":" + r.line + ": nothing at '" + r.value + "' for " + r.member.Name);
				SetValue(r.target, r.member, v);
			}
			return root;
		}

		static GameObject Get(Dictionary<string, GameObject> objects, GameObject root, string path)
		{
			if (objects.TryGetValue(path, out GameObject go)) return go;
			int slash = path.LastIndexOf('/');
			if (slash < 0) throw new FormatException("'" + path + "' is outside the root " + root.name);
			GameObject parent = Get(objects, root, path.Substring(0, slash));
			go = new GameObject(path.Substring(slash + 1), true);
			go.transform.AttachTo(parent.transform);
			objects[path] = go;
			return go;
		}

		static void Item(GameObject go, string item, List<(object, MemberInfo, Type, string, int)> refs, int line)
		{
			if (item == "inactive") { go.activeSelf_ = false; return; }
			int eq = item.IndexOf('='), sp = item.IndexOf(' ');
			if (eq > 0 && (sp < 0 || eq < sp))
			{
				string key = item.Substring(0, eq).Trim(), value = Value(item.Substring(eq + 1));
				switch (key)
				{
					case "tag": go.tag = value; break;
					case "layer":
						go.layer = int.TryParse(value, out int l) ? l : LayerMask.NameToLayer(value);
						break;
					case "pos": go.transform.localPosition = (Vector3)Convert(value, typeof(Vector3)); break;
					case "scale": go.transform.localScale = (Vector3)Convert(value, typeof(Vector3)); break;
					case "rot": go.transform.localEulerAngles = (Vector3)Convert(value, typeof(Vector3)); break;
					default: throw new FormatException("unknown object setting '" + key + "'");
				}
				return;
			}
			string typeName = sp < 0 ? item : item.Substring(0, sp);
			Type type = FindType(typeName);
			if (type == null) throw new FormatException("no component type '" + typeName + "'");
			Component c = type == typeof(Transform) ? go.transform : go.AddComponentQuiet(type);
			if (sp < 0) return;
			foreach (string a in item.Substring(sp + 1).Split(';'))
			{
				if (a.Trim().Length == 0) continue;
				int e = a.IndexOf('=');
				if (e <= 0) throw new FormatException("expected key=value in '" + a.Trim() + "'");
				string key = a.Substring(0, e).Trim(), value = Value(a.Substring(e + 1));
				MemberInfo m = FindMember(type, key);
				if (m == null) throw new FormatException(typeName + " has no settable member '" + key + "'");
				Type mt = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
				if (typeof(GameObject).IsAssignableFrom(mt) || typeof(Component).IsAssignableFrom(mt))
					refs.Add((c, m, mt, value, line));
				else
					SetValue(c, m, Convert(value, mt));
			}
		}

		static string Value(string raw) { return raw.Trim().Replace("\\n", "\n"); }

		static MemberInfo FindMember(Type type, string key)
		{
			foreach (StringComparison cmp in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
			{
				for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (string.Equals(f.Name, key, cmp) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly)
							return f;
					foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
						if (string.Equals(p.Name, key, cmp) && p.SetMethod != null && p.SetMethod.IsPublic && p.GetIndexParameters().Length == 0)
							return p;
				}
			}
			return null;
		}

		static void SetValue(object target, MemberInfo m, object value)
		{
			if (m is FieldInfo f) f.SetValue(target, value);
			else ((PropertyInfo)m).SetValue(target, value);
		}

		// A GameObject/Transform/component member: a path inside the prefab (full or from the root);
		// a component found nowhere in it is loaded as an asset (an atlas or font prefab).
		static object Reference(Dictionary<string, GameObject> objects, GameObject root, Type type, string value)
		{
			if (!objects.TryGetValue(value, out GameObject go))
			{
				Transform t = root.transform.Find(value);
				go = t != null ? t.gameObject : null;
			}
			if (go == null) return typeof(Component).IsAssignableFrom(type) ? Resources.Load(value, type) : null;
			if (type.IsAssignableFrom(typeof(GameObject))) return go;
			Component c = go.GetComponent(type);
			return c ? c : null;
		}

		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		internal static object Convert(string s, Type t)
		{
			if (t == typeof(string)) return s;
			if (t.IsEnum) return Enum.Parse(t, s, true);
			if (t == typeof(bool)) return s == "1" || bool.Parse(s);
			if (t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color))
			{
				string[] p = s.Split(',');
				float F(int i) => i < p.Length ? float.Parse(p[i].Trim(), Inv) : 0f;
				if (t == typeof(Vector2)) return new Vector2(F(0), F(1));
				if (t == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
				return new Color(F(0), F(1), F(2), p.Length > 3 ? F(3) : 1f);
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				Object asset = Resources.Load(s, t);
				if (!asset) throw new FormatException("no " + t.Name + " at Resources/" + s);
				return asset;
			}
			if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, Inv);
			throw new FormatException("can't set a " + t.Name + " from text");
		}

		static Type FindType(string name)
		{
			if (types == null || !types.ContainsKey(name))
			{
				LoadReferences();
				types = ScanTypes();
			}
			types.TryGetValue(name, out Type t);
			return t;
		}

		// The game's assembly may not be loaded yet when a prefab names its types first.
		static void LoadReferences()
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm.IsDynamic) continue;
				foreach (AssemblyName r in asm.GetReferencedAssemblies())
				{
					try { Assembly.Load(r); }
					catch (Exception) { }
				}
			}
		}

		// Component types by simple name: global namespace first, then UnityEngine, then the rest.
		static Dictionary<string, Type> ScanTypes()
		{
			var found = new Dictionary<string, Type>();
			var rank = new Dictionary<string, int>();
			string engine = typeof(Component).Assembly.GetName().Name;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm != typeof(Component).Assembly && !Array.Exists(asm.GetReferencedAssemblies(), r => r.Name == engine)) continue;
				Type[] all;
				try { all = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { all = e.Types; }
				foreach (Type t in all)
				{
					if (t == null || t.IsAbstract || t.IsGenericTypeDefinition || !typeof(Component).IsAssignableFrom(t)) continue;
					int r = t.Namespace == null ? (t.IsNested ? 2 : 0) : t.Namespace == "UnityEngine" ? 1 : 3;
					if (!rank.TryGetValue(t.Name, out int old) || r < old) { rank[t.Name] = r; found[t.Name] = t; }
				}
			}
			return found;
		}
	}
}
