// Stand-in for SimpleJSON (SimpleJSON): a JSON node tree (JSONObject, JSONArray, JSONString, JSONNumber, JSONBool, JSONNull)
// with real parsing (through the MiniJSON stand-in's parser) and writing. A missing key or index answers a null-like node
// (== null, IsNull, Value "", AsInt 0, AsArray empty, AsObject null). Enumerating a node gives its child nodes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
	public enum JSONNodeType { Array = 1, Object = 2, String = 3, Number = 4, NullValue = 5, Boolean = 6, None = 7 }

	public static class JSON
	{
		public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
	}

	public abstract class JSONNode : IEnumerable<JSONNode>
	{
		public abstract JSONNodeType Tag { get; }
		public virtual JSONNode this[int aIndex] { get => new JSONMissing(); set { } }
		/// <summary>
		/// Setting a key or index on a missing node is dropped here, so root["a"]["b"] = 1 leaves
		/// root without "a"; in SimpleJSON a missing key answers a lazy node that adds itself to
		/// its parent when it is set.
		/// </summary>
		public virtual JSONNode this[string aKey] { get => new JSONMissing(); set { } }
		public virtual string Value { get => ""; set { } }
		public virtual int Count => 0;
		public virtual bool IsNull => false;
		public virtual IEnumerable<string> Keys => Enumerable.Empty<string>();
		public virtual IEnumerable<JSONNode> Children => Enumerable.Empty<JSONNode>();
		public virtual bool HasKey(string aKey) => false;
		public virtual void Add(string aKey, JSONNode aItem) { }
		public void Add(JSONNode aItem) => Add(null, aItem);
		public virtual JSONNode Remove(string aKey) => null;

		public virtual double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
		public int AsInt => (int)AsDouble;
		public float AsFloat => (float)AsDouble;
		public long AsLong => long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : (long)AsDouble;
		public virtual bool AsBool => bool.TryParse(Value, out var v) ? v : !string.IsNullOrEmpty(Value);
		public virtual JSONArray AsArray => this as JSONArray;
		public virtual JSONObject AsObject => this as JSONObject;

		public IEnumerator<JSONNode> GetEnumerator() => Children.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public override string ToString()
		{
			var sb = new StringBuilder();
			WriteTo(sb);
			return sb.ToString();
		}

		internal abstract void WriteTo(StringBuilder sb);

		public static JSONNode Parse(string aJSON) =>
			string.IsNullOrWhiteSpace(aJSON) ? new JSONMissing() : From(MiniJSON.Json.Parse(aJSON));

		static JSONNode From(object o)
		{
			switch (o)
			{
				case null: return new JSONNull();
				case string s: return new JSONString(s);
				case bool b: return new JSONBool(b);
				case long l: return new JSONNumber(l);
				case double d: return new JSONNumber(d);
				case Dictionary<string, object> dict:
					var obj = new JSONObject();
					foreach (var kv in dict) obj.Add(kv.Key, From(kv.Value));
					return obj;
				default:
					var arr = new JSONArray();
					foreach (var item in (List<object>)o) arr.Add(From(item));
					return arr;
			}
		}

		public static implicit operator JSONNode(string s) => s == null ? new JSONNull() : new JSONString(s);
		public static implicit operator string(JSONNode d) => d == null ? null : d.Value;
		public static implicit operator JSONNode(double n) => new JSONNumber(n);
		public static implicit operator double(JSONNode d) => d == null ? 0 : d.AsDouble;
		public static implicit operator JSONNode(float n) => new JSONNumber(n);
		public static implicit operator float(JSONNode d) => d == null ? 0 : d.AsFloat;
		public static implicit operator JSONNode(int n) => new JSONNumber(n);
		public static implicit operator int(JSONNode d) => d == null ? 0 : d.AsInt;
		public static implicit operator JSONNode(long n) => new JSONNumber(n);
		public static implicit operator long(JSONNode d) => d == null ? 0 : d.AsLong;
		public static implicit operator JSONNode(bool b) => new JSONBool(b);
		public static implicit operator bool(JSONNode d) => d != null && d.AsBool;

		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			bool aNull = a is null || a.IsNull, bNull = b is null || b is JSONNode { IsNull: true };
			return aNull || bNull ? aNull && bNull : a.Equals(b);
		}

		public static bool operator !=(JSONNode a, object b) => !(a == b);
		/// <summary>
		/// Equality here is by reference only, so root["x"] == "abc" is false even when that value
		/// is "abc", unlike SimpleJSON, whose string and number nodes compare their values with
		/// strings, numbers and like nodes.
		/// </summary>
		public override bool Equals(object obj) => ReferenceEquals(this, obj);
		public override int GetHashCode() => base.GetHashCode();
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> _list = new List<JSONNode>();
		public override JSONNodeType Tag => JSONNodeType.Array;
		public override int Count => _list.Count;
		public override IEnumerable<JSONNode> Children => _list;

		public override JSONNode this[int aIndex]
		{
			get => aIndex >= 0 && aIndex < _list.Count ? _list[aIndex] : new JSONMissing();
			set
			{
				if (aIndex >= 0 && aIndex < _list.Count) _list[aIndex] = value ?? new JSONNull();
				else _list.Add(value ?? new JSONNull());
			}
		}

		public override JSONNode this[string aKey] { get => new JSONMissing(); set => _list.Add(value ?? new JSONNull()); }
		public override void Add(string aKey, JSONNode aItem) => _list.Add(aItem ?? new JSONNull());

		internal override void WriteTo(StringBuilder sb)
		{
			sb.Append('[');
			for (var i = 0; i < _list.Count; i++)
			{
				if (i > 0) sb.Append(',');
				_list[i].WriteTo(sb);
			}
			sb.Append(']');
		}
	}

	public class JSONObject : JSONNode
	{
		readonly Dictionary<string, JSONNode> _dict = new Dictionary<string, JSONNode>();
		public override JSONNodeType Tag => JSONNodeType.Object;
		public override int Count => _dict.Count;
		public override IEnumerable<string> Keys => _dict.Keys;
		public override IEnumerable<JSONNode> Children => _dict.Values;
		public override bool HasKey(string aKey) => _dict.ContainsKey(aKey);

		public override JSONNode this[string aKey]
		{
			get => _dict.TryGetValue(aKey, out var v) ? v : new JSONMissing();
			set => _dict[aKey] = value ?? new JSONNull();
		}

		public override JSONNode this[int aIndex]
		{
			get => aIndex >= 0 && aIndex < _dict.Count ? _dict.Values.ElementAt(aIndex) : new JSONMissing();
			set { if (aIndex >= 0 && aIndex < _dict.Count) _dict[_dict.Keys.ElementAt(aIndex)] = value ?? new JSONNull(); }
		}

		public override void Add(string aKey, JSONNode aItem) => _dict[aKey ?? Guid.NewGuid().ToString()] = aItem ?? new JSONNull();

		public override JSONNode Remove(string aKey) => _dict.Remove(aKey, out var v) ? v : null;

		internal override void WriteTo(StringBuilder sb)
		{
			sb.Append('{');
			var first = true;
			foreach (var kv in _dict)
			{
				if (!first) sb.Append(',');
				first = false;
				MiniJSON.Json.WriteString(sb, kv.Key);
				sb.Append(':');
				kv.Value.WriteTo(sb);
			}
			sb.Append('}');
		}
	}

	public class JSONString : JSONNode
	{
		string _data;
		public JSONString(string aData) { _data = aData; }
		public override JSONNodeType Tag => JSONNodeType.String;
		public override string Value { get => _data; set => _data = value; }
		internal override void WriteTo(StringBuilder sb) => MiniJSON.Json.WriteString(sb, _data);
	}

	public class JSONNumber : JSONNode
	{
		double _data;
		public JSONNumber(double aData) { _data = aData; }
		public override JSONNodeType Tag => JSONNodeType.Number;
		public override string Value
		{
			get => _data.ToString("R", CultureInfo.InvariantCulture);
			set { if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) _data = v; }
		}
		public override double AsDouble => _data;
		public override bool AsBool => _data != 0;
		internal override void WriteTo(StringBuilder sb) => sb.Append(Value);
	}

	public class JSONBool : JSONNode
	{
		bool _data;
		public JSONBool(bool aData) { _data = aData; }
		public override JSONNodeType Tag => JSONNodeType.Boolean;
		public override string Value { get => _data ? "true" : "false"; set { if (bool.TryParse(value, out var v)) _data = v; } }
		public override double AsDouble => _data ? 1 : 0;
		public override bool AsBool => _data;
		internal override void WriteTo(StringBuilder sb) => sb.Append(Value);
	}

	public class JSONNull : JSONNode
	{
		public override JSONNodeType Tag => JSONNodeType.NullValue;
		public override string Value { get => "null"; set { } }
		public override bool IsNull => true;
		public override bool AsBool => false;
		internal override void WriteTo(StringBuilder sb) => sb.Append("null");
	}

	/// <summary>What a missing key or index answers: null-like, Value "", an empty array for AsArray.</summary>
	class JSONMissing : JSONNode
	{
		public override JSONNodeType Tag => JSONNodeType.None;
		public override bool IsNull => true;
		/// <summary>
		/// This is a fresh array with no parent, so items added to it are lost, whereas
		/// SimpleJSON's lazy node attaches the new array under the missing key.
		/// </summary>
		public override JSONArray AsArray => new JSONArray();
		internal override void WriteTo(StringBuilder sb) => sb.Append("null");
	}
}
