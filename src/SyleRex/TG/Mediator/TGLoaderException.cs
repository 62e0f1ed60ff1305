/*
 * Exception types for the loader: a base type with an optional message and three subtypes. Two
 * subtypes build their message from the arguments given; one carries only the default message.
 */
using System;

namespace SyleRex.TG.Mediator
{
	public class TGLoaderException : Exception
	{
		public TGLoaderException(string message) : base(message)
		{
		}

		public TGLoaderException() : base()
		{
		}
	}
	
	public class ShaMismatchException : TGLoaderException
	{
		/// <summary>
		/// The message quotes the URL, the SHA actually received and the SHA expected, in that
		/// order.
		/// </summary>
		public ShaMismatchException(string url, string curentSha, string expectedSha) : 
			base("SHA for \"" + url + "\" is \"" + curentSha + "\". But expected: \"" + expectedSha + "\".")
		{
		}
	}
	
	public class LoadErrorException : TGLoaderException
	{
		/// <summary>
		/// The code is a long and is appended as a number after the URL.
		/// </summary>
		public LoadErrorException(string url, long code) : 
			base("Load \"" + url + "\" with error. Code: " + code)
		{
		}
	}
	
	public class LoaderNotInitedException : TGLoaderException
	{
		/// <summary>
		/// Passes no message, so Message holds the default text supplied by Exception.
		/// </summary>
		public LoaderNotInitedException() : base()
		{
		}
	}
}
