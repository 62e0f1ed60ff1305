/*
 * Base for credential failures, derived from TGException. Each constructor passes its arguments
 * unchanged to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace SyleRex.TG.Core.Exceptions
{
  public class CredentialsException : TGException
  {
    public CredentialsException()
    {
    }

    public CredentialsException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Serialization constructor, protected so only the runtime and subclasses call it, with info
    /// marked NotNull.
    /// </summary>
    protected CredentialsException([NotNull] SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    public CredentialsException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
  }
}
