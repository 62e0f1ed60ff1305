/*
 * Root of this exception hierarchy, derived directly from System.Exception. CredentialsException
 * and HttpException branch from it.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace SyleRex.TG.Core.Exceptions
{
  public class TGException : Exception
  {
    public TGException()
    {
    }

    public TGException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Protected serialization constructor that derived types chain to from their own serialization
    /// constructors.
    /// </summary>
    protected TGException([NotNull] SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    public TGException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
  }
}
