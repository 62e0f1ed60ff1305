// Stand-in for UnityEngine (assertions): the exception a failed assertion throws, with the caller's message appended.
using System;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage)
			: base(string.IsNullOrEmpty(userMessage) ? message : message + "\n" + userMessage) { }
	}
}
