// Stand-in for the Parse SDK (namespace Parse): there is no server; what is saved in this run is kept in
// memory and queries answer over it. Tasks come back completed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		// The "server": one saved copy per object, in the order first saved.
		static List<ParseObject> store = new List<ParseObject>();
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
			lock (store)
			{
				if (ObjectId == null)
					ObjectId = "o" + (++lastId).ToString("D9");
				int index = store.FindIndex(delegate(ParseObject o) { return o.ObjectId == ObjectId; });
				if (index < 0)
					store.Add(Copy(this));
				else
					store[index] = Copy(this);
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
			lock (store)
			{
				foreach (ParseObject saved in store)
				{
					if (found.Count >= limit || saved.className != className)
						continue;
					bool match = true;
					foreach (KeyValuePair<string, object> pair in where)
					{
						object value;
						match = match && saved.data.TryGetValue(pair.Key, out value) && Same(value, pair.Value);
					}
					if (match)
						found.Add(Copy(saved));
				}
			}
			return found;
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
