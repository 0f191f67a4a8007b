// Stand-in for the Java class java.lang.String, as the plug-in wrappers build it.

namespace java.lang
{
	public class String
	{
		string value;

		public String(string value)
		{
			this.value = value;
		}

		public override string ToString()
		{
			return value;
		}
	}
}
