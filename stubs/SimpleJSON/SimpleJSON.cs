// Replaces the SimpleJSON library (JSON.Parse, JSONNode, JSONClass, JSONArray) with the members the game calls;
// System.Text.Json reads and writes the text.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		/// <summary>The tree of a JSON text; null for an empty text. Malformed text throws.</summary>
		public static JSONNode Parse(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return null;
			using (JsonDocument doc = JsonDocument.Parse(text))
				return JSONNode.From(doc.RootElement);
		}
	}

	public abstract class JSONNode
	{
		/// <summary>A missing key gives a node that equals null; reading through it gives more of the same.</summary>
		public virtual JSONNode this[string key]
		{
			get { return new JSONLazyCreator(); }
			// Assigning a key through any node but a JSONClass does nothing in this stub, so
			// writing through a missing key stores nothing. In SimpleJSON, the node a missing key
			// reads as creates the object on assignment and attaches it to its parent.
			set { }
		}

		internal virtual string Value { get { return ""; } }

		/// <summary>
		/// This is a no-op on every node but JSONArray, including the node a missing key reads as.
		/// In SimpleJSON that node turns into an array holding the item and attaches itself to its
		/// parent.
		/// </summary>
		public virtual void Add(JSONNode item) { }

		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public virtual int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
					return i;
				double d;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return (int)d;
				return 0;
			}
		}

		public virtual IEnumerator GetEnumerator() { yield break; }

		internal abstract void Write(Utf8JsonWriter w);

		/// <summary>The node as compact JSON text.</summary>
		public override string ToString()
		{
			using (var stream = new MemoryStream())
			{
				using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					Write(w);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static implicit operator JSONNode(string s)
		{
			return s == null ? (JSONNode)new JSONNull() : new JSONData(s, false);
		}

		public static implicit operator string(JSONNode node)
		{
			return node == null ? null : node.Value;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && (a is JSONLazyCreator || a is JSONNull))
				return true;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj) { return this == obj; }

		public override int GetHashCode() { return base.GetHashCode(); }

		internal static JSONNode From(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				var obj = new JSONClass();
				foreach (JsonProperty p in e.EnumerateObject())
					obj[p.Name] = From(p.Value);
				return obj;
			case JsonValueKind.Array:
				var arr = new JSONArray();
				foreach (JsonElement item in e.EnumerateArray())
					arr.Add(From(item));
				return arr;
			case JsonValueKind.String:
				return new JSONData(e.GetString(), false);
			case JsonValueKind.Null:
			case JsonValueKind.Undefined:
				return new JSONNull();
			default: // numbers, true, false keep their text
				return new JSONData(e.GetRawText(), true);
			}
		}
	}

	public class JSONClass : JSONNode
	{
		readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

		public override JSONNode this[string key]
		{
			get
			{
				foreach (var kv in items)
					if (kv.Key == key)
						return kv.Value;
				return new JSONLazyCreator();
			}
			set
			{
				if (value is JSONLazyCreator || (object)value == null)
					value = new JSONNull();
				for (int i = 0; i < items.Count; ++i)
				{
					if (items[i].Key == key)
					{
						items[i] = new KeyValuePair<string, JSONNode>(key, value);
						return;
					}
				}
				items.Add(new KeyValuePair<string, JSONNode>(key, value));
			}
		}

		public override IEnumerator GetEnumerator()
		{
			foreach (var kv in items)
				yield return kv.Value;
		}

		internal override void Write(Utf8JsonWriter w)
		{
			w.WriteStartObject();
			foreach (var kv in items)
			{
				w.WritePropertyName(kv.Key);
				kv.Value.Write(w);
			}
			w.WriteEndObject();
		}
	}

	public class JSONArray : JSONNode, IEnumerable
	{
		readonly List<JSONNode> items = new List<JSONNode>();

		public override void Add(JSONNode item)
		{
			items.Add((object)item == null || item is JSONLazyCreator ? new JSONNull() : item);
		}

		public override IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		internal override void Write(Utf8JsonWriter w)
		{
			w.WriteStartArray();
			foreach (JSONNode item in items)
				item.Write(w);
			w.WriteEndArray();
		}
	}

	/// <summary>A string, or the text of a number or true/false.</summary>
	public class JSONData : JSONNode
	{
		readonly string value;
		readonly bool raw;

		internal JSONData(string value, bool raw)
		{
			this.value = value;
			this.raw = raw;
		}

		internal override string Value { get { return value; } }

		internal override void Write(Utf8JsonWriter w)
		{
			if (raw)
				w.WriteRawValue(value);
			else
				w.WriteStringValue(value);
		}
	}

	/// <summary>JSON null; equals null.</summary>
	class JSONNull : JSONNode
	{
		internal override string Value { get { return null; } }

		internal override void Write(Utf8JsonWriter w) { w.WriteNullValue(); }
	}

	/// <summary>What a missing key reads as: equals null, reads as a null string, 0, and an empty array.</summary>
	class JSONLazyCreator : JSONNode
	{
		internal override string Value { get { return null; } }

		public override JSONArray AsArray { get { return new JSONArray(); } }

		internal override void Write(Utf8JsonWriter w) { w.WriteNullValue(); }
	}
}
