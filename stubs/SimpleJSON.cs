// Stand-in for the SimpleJSON library: JSON nodes, parsed and written by System.Text.Json.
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
		/// <summary>The node of the JSON text; null or empty text gives a missing node.</summary>
		public static JSONNode Parse (string text)
		{
			if (string.IsNullOrEmpty(text)) return new JSONNode();
			using (JsonDocument doc = JsonDocument.Parse(text)) return JSONNode.From(doc.RootElement);
		}
	}

	/// <summary>
	/// A value: a string, or a number/true/false kept as written. With no value (a missing key or
	/// index, or JSON null) it is a missing node, which == null, converts to a null string and 0.
	/// </summary>
	public class JSONNode
	{
		string mValue;
		bool mLiteral;

		internal JSONNode () { }
		internal JSONNode (string value, bool literal) { mValue = value; mLiteral = literal; }

		/// <summary>
		/// Setting a key on any node that is not a JSONClass stores nothing here, so n["a"]["b"] =
		/// v on a missing "a" is lost; SimpleJSON's lazy node would create the object on assignment
		/// and keep the value.
		/// </summary>
		public virtual JSONNode this[string key] { get { return new JSONNode(); } set { } }
		public virtual JSONNode this[int index] { get { return new JSONNode(); } }
		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
		public virtual string Value { get { return mValue ?? string.Empty; } }

		public JSONClass AsObject { get { return (this as JSONClass) ?? new JSONClass(); } }
		public JSONArray AsArray { get { return (this as JSONArray) ?? new JSONArray(); } }
		public int AsInt { get { return (int)AsDouble(); } }
		public float AsFloat { get { return (float)AsDouble(); } }

		double AsDouble ()
		{
			double d;
			return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
		}

		static bool IsMissing (JSONNode n)
		{
			return (object)n == null || (n.GetType() == typeof(JSONNode) && n.mValue == null);
		}

		public static implicit operator string (JSONNode n) { return IsMissing(n) ? null : n.Value; }
		public static implicit operator JSONNode (string s) { return new JSONNode(s, false); }

		public static bool operator == (JSONNode a, object b)
		{
			JSONNode bn = b as JSONNode;
			if (b == null || ((object)bn != null && IsMissing(bn))) return IsMissing(a);
			return (object)a == b;
		}
		public static bool operator != (JSONNode a, object b) { return !(a == b); }
		public override bool Equals (object o) { return this == o; }
		public override int GetHashCode () { return base.GetHashCode(); }

		/// <summary>The JSON text.</summary>
		public override string ToString ()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					Write(w);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		internal virtual void Write (Utf8JsonWriter w)
		{
			if (mValue == null) w.WriteNullValue();
			else if (mLiteral) w.WriteRawValue(mValue);
			else w.WriteStringValue(mValue);
		}

		internal static JSONNode From (JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JSONClass c = new JSONClass();
					foreach (JsonProperty p in e.EnumerateObject()) c[p.Name] = From(p.Value);
					return c;
				case JsonValueKind.Array:
					JSONArray a = new JSONArray();
					foreach (JsonElement item in e.EnumerateArray()) a.mList.Add(From(item));
					return a;
				case JsonValueKind.String: return new JSONNode(e.GetString(), false);
				case JsonValueKind.Null: return new JSONNode();
				default: return new JSONNode(e.GetRawText(), true);
			}
		}
	}

	/// <summary>A JSON object; keys keep the order they were first set in.</summary>
	public class JSONClass : JSONNode
	{
		OrderedDictionary<string, JSONNode> mDict = new OrderedDictionary<string, JSONNode>();

		public JSONClass () { }

		public override JSONNode this[string key]
		{
			get { JSONNode n; return mDict.TryGetValue(key, out n) ? n : new JSONNode(); }
			set { mDict[key] = (object)value == null ? new JSONNode() : value; }
		}

		public override IEnumerable<JSONNode> Childs { get { return mDict.Values; } }

		internal override void Write (Utf8JsonWriter w)
		{
			w.WriteStartObject();
			foreach (KeyValuePair<string, JSONNode> kv in mDict) { w.WritePropertyName(kv.Key); kv.Value.Write(w); }
			w.WriteEndObject();
		}
	}

	public class JSONArray : JSONNode
	{
		internal List<JSONNode> mList = new List<JSONNode>();

		internal JSONArray () { }

		public int Count { get { return mList.Count; } }

		public override JSONNode this[int index]
		{
			get { return (index >= 0 && index < mList.Count) ? mList[index] : new JSONNode(); }
		}

		public override IEnumerable<JSONNode> Childs { get { return mList; } }

		internal override void Write (Utf8JsonWriter w)
		{
			w.WriteStartArray();
			foreach (JSONNode n in mList) n.Write(w);
			w.WriteEndArray();
		}
	}
}
