// Stand-in for the Java class java.util.HashMap: the event attributes the analytics wrappers fill.
using System.Collections.Generic;

namespace java.util
{
	public class HashMap
	{
		Dictionary<string, object> map = new Dictionary<string, object>();

		public object put(object key, object value)
		{
			object old;
			map.TryGetValue(key.ToString(), out old);
			map[key.ToString()] = value;
			return old;
		}

		public override string ToString()
		{
			List<string> pairs = new List<string>();
			foreach (KeyValuePair<string, object> pair in map)
				pairs.Add(pair.Key + "=" + pair.Value);
			return "{" + string.Join(", ", pairs.ToArray()) + "}";
		}
	}
}
