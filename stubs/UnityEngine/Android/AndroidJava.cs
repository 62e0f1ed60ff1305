// Stand-in for UnityEngine (Android Java bridge): this player runs on no Android device, so there is no Java class to reach:
// creating a Java object or class fails as a missing class does on a device, with the exception the bridge throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { throw Missing(className); }

		internal static AndroidJavaException Missing(string className) =>
			new AndroidJavaException("java.lang.ClassNotFoundException: " + className);

		public ReturnType Call<ReturnType>(string methodName, params object[] args) => throw Missing(methodName);

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public FieldType GetStatic<FieldType>(string fieldName) => throw Missing(fieldName);
	}
}
