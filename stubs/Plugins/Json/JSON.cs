// Stand-in for the JSON helper class the app is built with: objects decode to Hashtable, arrays to
// ArrayList, numbers to double; JsonEncode writes dictionaries, lists, strings, numbers and booleans.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

public class JSON
{
	public static object JsonDecode(string json)
	{
		bool success = true;
		return JsonDecode(json, ref success);
	}

	public static object JsonDecode(string json, ref bool success)
	{
		success = json != null;
		int i = 0;
		object value = success ? ParseValue(json, ref i, ref success) : null;
		SkipSpace(json, ref i);
		success = success && i == json.Length;
		return success ? value : null;
	}

	public static string JsonEncode(object json)
	{
		StringBuilder sb = new StringBuilder();
		WriteValue(sb, json);
		return sb.ToString();
	}

	static void SkipSpace(string s, ref int i)
	{
		while (s != null && i < s.Length && char.IsWhiteSpace(s[i]))
			i++;
	}

	static bool Next(string s, ref int i, char c)
	{
		SkipSpace(s, ref i);
		if (i < s.Length && s[i] == c)
		{
			i++;
			return true;
		}
		return false;
	}

	static object ParseValue(string s, ref int i, ref bool ok)
	{
		SkipSpace(s, ref i);
		if (Next(s, ref i, '{'))
		{
			Hashtable table = new Hashtable();
			if (Next(s, ref i, '}'))
				return table;
			do
			{
				SkipSpace(s, ref i);
				string key = i < s.Length && s[i] == '"' ? ParseString(s, ref i, ref ok) : null;
				if (key == null || !Next(s, ref i, ':'))
				{
					ok = false;
					return null;
				}
				table[key] = ParseValue(s, ref i, ref ok);
			}
			while (ok && Next(s, ref i, ','));
			ok = ok && Next(s, ref i, '}');
			return table;
		}
		if (Next(s, ref i, '['))
		{
			ArrayList list = new ArrayList();
			if (Next(s, ref i, ']'))
				return list;
			do
				list.Add(ParseValue(s, ref i, ref ok));
			while (ok && Next(s, ref i, ','));
			ok = ok && Next(s, ref i, ']');
			return list;
		}
		if (i < s.Length && s[i] == '"')
			return ParseString(s, ref i, ref ok);
		foreach (string word in new string[] { "true", "false", "null" })
		{
			if (string.CompareOrdinal(s, i, word, 0, word.Length) == 0)
			{
				i += word.Length;
				return word == "null" ? null : (object)(word == "true");
			}
		}
		int start = i;
		while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0)
			i++;
		double number = 0;
		ok = ok && i > start && double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		return ok ? (object)number : null;
	}

	static string ParseString(string s, ref int i, ref bool ok)
	{
		StringBuilder sb = new StringBuilder();
		for (i++; i < s.Length; i++)
		{
			char c = s[i];
			if (c == '"')
			{
				i++;
				return sb.ToString();
			}
			if (c == '\\' && ++i < s.Length)
			{
				c = s[i];
				int code;
				if (c == 'u' && i + 4 < s.Length && int.TryParse(s.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
				{
					sb.Append((char)code);
					i += 4;
					continue;
				}
				int k = "bfnrt".IndexOf(c);
				c = k >= 0 ? "\b\f\n\r\t"[k] : c;
			}
			sb.Append(c);
		}
		ok = false;
		return null;
	}

	static void WriteValue(StringBuilder sb, object value)
	{
		TypeCode code = value == null ? TypeCode.Empty : Type.GetTypeCode(value.GetType());
		if (value == null)
			sb.Append("null");
		else if (value is bool)
			sb.Append((bool)value ? "true" : "false");
		else if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
			sb.Append(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
		else if (value is IDictionary)
		{
			sb.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				sb.Append(first ? "" : ",");
				WriteString(sb, entry.Key.ToString());
				sb.Append(':');
				WriteValue(sb, entry.Value);
				first = false;
			}
			sb.Append('}');
		}
		else if (value is IEnumerable && !(value is string))
		{
			sb.Append('[');
			bool first = true;
			foreach (object item in (IEnumerable)value)
			{
				sb.Append(first ? "" : ",");
				WriteValue(sb, item);
				first = false;
			}
			sb.Append(']');
		}
		else
			WriteString(sb, value.ToString());
	}

	static void WriteString(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s)
		{
			int k = "\"\\\b\f\n\r\t".IndexOf(c);
			if (k >= 0)
				sb.Append('\\').Append("\"\\bfnrt"[k]);
			else if (c < ' ')
				sb.Append("\\u").Append(((int)c).ToString("x4"));
			else
				sb.Append(c);
		}
		sb.Append('"');
	}
}
