// Stand-in for the Parse SDK (namespace Parse): there is no server; what is saved is kept in the file
// parse-server.json of persistentDataPath (read lazily, written on every save) and queries answer over it,
// so a fresh caches folder is a fresh server and the same folder is the same one. Tasks come back completed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using LitJson;

namespace Parse
{
	public class ParseObject
	{
		// The "server": one saved copy per object, in the order first saved.
		static readonly object gate = new object();
		static List<ParseObject> store;
		static string loadedFrom;
		static int lastId;

		string className;
		Dictionary<string, object> data = new Dictionary<string, object>();

		public string ObjectId { get; private set; }

		public ParseObject(string className)
		{
			this.className = className;
		}

		public object this[string key]
		{
			get { return data[key]; }
			set { data[key] = value; }
		}

		public T Get<T>(string key)
		{
			object value = data[key];
			if (value is T)
				return (T)value;
			if (typeof(T) == typeof(List<object>) && value is IEnumerable)
				return (T)(object)CopyList((IEnumerable)value);
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		public Task SaveAsync()
		{
			lock (gate)
			{
				List<ParseObject> store = Store();
				if (ObjectId == null)
					ObjectId = "o" + (++lastId).ToString("D9");
				int index = store.FindIndex(delegate(ParseObject o) { return o.ObjectId == ObjectId; });
				if (index < 0)
					store.Add(Copy(this));
				else
					store[index] = Copy(this);
				JsonWriter writer = new JsonWriter();
				writer.WriteArrayStart();
				foreach (ParseObject saved in store)
				{
					writer.WriteObjectStart();
					writer.WritePropertyName("className");
					writer.Write(saved.className);
					writer.WritePropertyName("objectId");
					writer.Write(saved.ObjectId);
					writer.WritePropertyName("fields");
					writer.WriteObjectStart();
					foreach (KeyValuePair<string, object> pair in saved.data)
					{
						writer.WritePropertyName(pair.Key);
						Write(writer, pair.Value);
					}
					writer.WriteObjectEnd();
					writer.WriteObjectEnd();
				}
				writer.WriteArrayEnd();
				File.WriteAllText(loadedFrom, writer.ToString());
			}
			return Task.CompletedTask;
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className, new List<KeyValuePair<string, object>>(), 100);
		}

		internal static List<ParseObject> Find(string className, List<KeyValuePair<string, object>> where, int limit)
		{
			List<ParseObject> found = new List<ParseObject>();
			lock (gate)
			{
				foreach (ParseObject saved in Store())
				{
					if (found.Count >= limit || saved.className != className)
						continue;
					bool match = true;
					foreach (KeyValuePair<string, object> pair in where)
					{
						object value;
						// Only scalar and pointer fields can match here. A list field never equals
						// a condition, because the stored lists are copies compared by reference.
						// Parse instead matches an array field that contains the value.
						match = match && saved.data.TryGetValue(pair.Key, out value) && Same(value, pair.Value);
					}
					if (match)
						found.Add(Copy(saved));
				}
			}
			return found;
		}

		// The saved objects of the current caches folder, read from its file the first time they are asked for.
		static List<ParseObject> Store()
		{
			string path = Path.Combine(UnityEngine.Application.persistentDataPath, "parse-server.json");
			if (store != null && loadedFrom == path)
				return store;
			store = new List<ParseObject>();
			loadedFrom = path;
			if (File.Exists(path))
			{
				foreach (JsonData saved in (IList)JsonMapper.ToObject(File.ReadAllText(path)))
				{
					ParseObject o = (ParseObject)Read(saved);
					foreach (DictionaryEntry field in (IDictionary)saved["fields"])
						o.data[(string)field.Key] = Read((JsonData)field.Value);
					store.Add(o);
				}
			}
			// Ids are given in order, one to each stored object.
			lastId = store.Count;
			return store;
		}

		// Values as the server's JSON has them: a reference to an object is {"className": ..., "objectId": ...},
		// and a stored object is its reference with "fields" added.
		static void Write(JsonWriter writer, object value)
		{
			if (value is ParseObject)
			{
				writer.WriteObjectStart();
				writer.WritePropertyName("className");
				writer.Write(((ParseObject)value).className);
				writer.WritePropertyName("objectId");
				writer.Write(((ParseObject)value).ObjectId);
				writer.WriteObjectEnd();
			}
			else if (value is IList)
			{
				writer.WriteArrayStart();
				foreach (object item in (IList)value)
					Write(writer, item);
				writer.WriteArrayEnd();
			}
			else if (value is bool)
				writer.Write((bool)value);
			else if (value is int)
				writer.Write((int)value);
			else if (value is long)
				writer.Write((long)value);
			else if (IsNumber(value))
				writer.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			else
				writer.Write((string)value);
		}

		static object Read(JsonData json)
		{
			if (json == null)
				return null;
			switch (json.GetJsonType())
			{
				case JsonType.Array:
					List<object> list = new List<object>();
					foreach (JsonData item in (IList)json)
						list.Add(Read(item));
					return list;
				case JsonType.Object:
					ParseObject pointer = new ParseObject((string)json["className"]);
					pointer.ObjectId = (string)json["objectId"];
					return pointer;
				case JsonType.String: return (string)json;
				case JsonType.Boolean: return (bool)json;
				case JsonType.Int: return (int)json;
				case JsonType.Long: return (long)json;
				default: return (double)json;
			}
		}

		static bool Same(object a, object b)
		{
			if (a is ParseObject || b is ParseObject)
				return a is ParseObject && b is ParseObject && ((ParseObject)a).ObjectId != null && ((ParseObject)a).ObjectId == ((ParseObject)b).ObjectId;
			if (IsNumber(a) && IsNumber(b))
				return Convert.ToDouble(a) == Convert.ToDouble(b);
			return object.Equals(a, b);
		}

		static bool IsNumber(object o)
		{
			TypeCode code = o == null ? TypeCode.Empty : Type.GetTypeCode(o.GetType());
			return code >= TypeCode.SByte && code <= TypeCode.Decimal;
		}

		// A copy as the server would hand it back: lists become List<object>.
		static ParseObject Copy(ParseObject source)
		{
			ParseObject copy = new ParseObject(source.className);
			copy.ObjectId = source.ObjectId;
			foreach (KeyValuePair<string, object> pair in source.data)
				copy.data[pair.Key] = pair.Value is IList ? CopyList((IList)pair.Value) : pair.Value;
			return copy;
		}

		static List<object> CopyList(IEnumerable items)
		{
			List<object> list = new List<object>();
			foreach (object item in items)
				list.Add(item);
			return list;
		}
	}

	public class ParseQuery<T> where T : ParseObject
	{
		string className;
		List<KeyValuePair<string, object>> where;
		int limit;

		internal ParseQuery(string className, List<KeyValuePair<string, object>> where, int limit)
		{
			this.className = className;
			this.where = where;
			this.limit = limit;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			List<KeyValuePair<string, object>> more = new List<KeyValuePair<string, object>>(where);
			more.Add(new KeyValuePair<string, object>(key, value));
			return new ParseQuery<T>(className, more, limit);
		}

		public ParseQuery<T> Limit(int count)
		{
			return new ParseQuery<T>(className, where, count);
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return Task.FromResult<IEnumerable<T>>(Find());
		}

		public Task<T> FirstAsync()
		{
			List<T> found = Find();
			if (found.Count == 0)
				return Task.FromException<T>(new InvalidOperationException("No results matched the query."));
			return Task.FromResult(found[0]);
		}

		public Task<int> CountAsync()
		{
			return Task.FromResult(Find().Count);
		}

		List<T> Find()
		{
			return ParseObject.Find(className, where, limit).ConvertAll(delegate(ParseObject o) { return (T)o; });
		}
	}

	public static class ParseExtensions
	{
		public static Task SaveAllAsync<T>(this IEnumerable<T> objects) where T : ParseObject
		{
			foreach (T o in objects)
				o.SaveAsync();
			return Task.CompletedTask;
		}
	}
}
