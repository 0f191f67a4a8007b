// Stand-in for Unity's Android Java bridge (UnityEngine): AndroidJavaObject/AndroidJavaClass hand each call
// to the C# class, in the loaded assemblies, whose full name is the Java class name (stubs/Plugins/Android);
// an unknown class throws as on a device. Raw JNI handles are kept in a table.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Differs from Unity's bridge in how it finds methods: Invoke runs the first public C# method
	/// whose name and argument count match and whose parameters accept the arguments. Unity instead
	/// picks the Java method by a JNI signature built from the argument types, so overloads may
	/// resolve differently here.
	/// </summary>
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		internal Type type;
		internal object instance;

		internal AndroidJavaObject(Type type, object instance)
		{
			this.type = type;
			this.instance = instance;
		}

		public AndroidJavaObject(string className, params object[] args)
		{
			type = JavaBridge.FindClass(className);
			object[] a = JavaBridge.Unwrap(args);
			try
			{
				instance = Activator.CreateInstance(type, a);
			}
			catch (TargetInvocationException e)
			{
				throw new AndroidJavaException(e.InnerException.ToString());
			}
			catch (MissingMethodException)
			{
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " takes " + a.Length + " arguments");
			}
		}

		public void Call(string methodName, params object[] args)
		{
			JavaBridge.Invoke(type, instance, methodName, args);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return JavaBridge.Convert<ReturnType>(JavaBridge.Invoke(type, instance, methodName, args));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			JavaBridge.Invoke(type, null, methodName, args);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return JavaBridge.Convert<ReturnType>(JavaBridge.Invoke(type, null, methodName, args));
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return JavaBridge.Convert<FieldType>(JavaBridge.GetMember(type, null, fieldName));
		}

		public IntPtr GetRawObject()
		{
			return JavaBridge.Handle(instance);
		}

		public IntPtr GetRawClass()
		{
			return JavaBridge.Handle(type);
		}

		/// <summary>
		/// Dispose does nothing in this stub, whereas Unity's releases the Java object's global
		/// reference.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(JavaBridge.FindClass(className), null)
		{
		}
	}

#pragma warning disable CS8981
	public struct jvalue
	{
		public bool z;
		public int i;
		public long j;
		public float f;
		public double d;
		public IntPtr l;
		internal object value;
	}

	public static class AndroidJNIHelper
	{
		public static jvalue[] CreateJNIArgArray(object[] args)
		{
			jvalue[] result = new jvalue[args.Length];
			for (int n = 0; n < args.Length; n++)
			{
				object a = args[n] is AndroidJavaObject ? ((AndroidJavaObject)args[n]).instance : args[n];
				result[n].value = a;
				if (a is bool) result[n].z = (bool)a;
				else if (a is int) result[n].i = (int)a;
				else if (a is long) result[n].j = (long)a;
				else if (a is float) result[n].f = (float)a;
				else if (a is double) result[n].d = (double)a;
				else if (a != null) result[n].l = JavaBridge.Handle(a);
			}
			return result;
		}

		// The signature is not needed: the method is found by name and argument count when called.
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
		{
			return JavaBridge.Handle(methodName);
		}

		// The stand-in's handles are not JNI local references, so there is nothing to free.
		public static void DeleteJNIArgArray(object[] args, jvalue[] jniArgs)
		{
		}
	}

	public static class AndroidJNI
	{
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			object target = JavaBridge.Resolve(obj);
			object[] a = new object[args.Length];
			for (int n = 0; n < args.Length; n++)
				a[n] = args[n].value != null ? args[n].value : JavaBridge.Resolve(args[n].l);
			object result = JavaBridge.Invoke(target.GetType(), target, (string)JavaBridge.Resolve(methodID), a);
			return result == null ? IntPtr.Zero : JavaBridge.Handle(result);
		}

		public static void DeleteLocalRef(IntPtr obj)
		{
		}
	}

	internal static class JavaBridge
	{
		static Dictionary<string, Type> classes = new Dictionary<string, Type>();
		static List<object> handles = new List<object>();

		internal static Type FindClass(string className)
		{
			Type type;
			if (classes.TryGetValue(className, out type))
				return type;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = asm.GetType(className);
				if (type != null)
					break;
			}
			if (type == null)
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			classes[className] = type;
			return type;
		}

		internal static object[] Unwrap(object[] args)
		{
			if (args == null)
				return new object[0];
			object[] a = new object[args.Length];
			for (int n = 0; n < args.Length; n++)
				a[n] = args[n] is AndroidJavaObject ? ((AndroidJavaObject)args[n]).instance : args[n];
			return a;
		}

		internal static object Invoke(Type type, object target, string name, object[] args)
		{
			object[] a = Unwrap(args);
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			foreach (MethodInfo m in type.GetMethods(flags))
			{
				if (m.Name != name || m.GetParameters().Length != a.Length || !Fits(m.GetParameters(), a))
					continue;
				try
				{
					return m.Invoke(target, a);
				}
				catch (TargetInvocationException e)
				{
					throw new AndroidJavaException(e.InnerException.ToString());
				}
			}
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + type.FullName + "." + name + " with " + a.Length + " arguments");
		}

		static bool Fits(ParameterInfo[] ps, object[] a)
		{
			for (int n = 0; n < ps.Length; n++)
			{
				Type pt = ps[n].ParameterType;
				if (a[n] == null ? pt.IsValueType : !pt.IsInstanceOfType(a[n]))
					return false;
			}
			return true;
		}

		internal static object GetMember(Type type, object target, string name)
		{
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			FieldInfo f = type.GetField(name, flags);
			if (f != null)
				return f.GetValue(target);
			// When no public field matches, a public property is read instead, unlike Unity's
			// GetStatic, which reads Java fields only.
			PropertyInfo p = type.GetProperty(name, flags);
			if (p != null)
				return p.GetValue(target, null);
			throw new AndroidJavaException("java.lang.NoSuchFieldError: " + type.FullName + "." + name);
		}

		internal static T Convert<T>(object value)
		{
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
			{
				if (value == null)
					return default(T);
				if (value is AndroidJavaObject)
					return (T)value;
				if (typeof(T) == typeof(AndroidJavaClass))
					return (T)(object)new AndroidJavaClass(((Type)value).FullName);
				return (T)(object)new AndroidJavaObject(value.GetType(), value);
			}
			if (value == null)
				return default(T);
			if (value is T)
				return (T)value;
			return (T)System.Convert.ChangeType(value, typeof(T));
		}

		internal static IntPtr Handle(object o)
		{
			int i = handles.IndexOf(o);
			if (i < 0)
			{
				handles.Add(o);
				i = handles.Count - 1;
			}
			// Handles here are list positions plus one and are never freed, unlike Unity, which
			// returns JNI references.
			return new IntPtr(i + 1);
		}

		internal static object Resolve(IntPtr handle)
		{
			int i = handle.ToInt32() - 1;
			return i >= 0 && i < handles.Count ? handles[i] : null;
		}
	}
}
