/*
 * Base for HTTP failures under TGException. It offers the usual four exception constructors, each
 * forwarding straight to the base.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace SyleRex.TG.Core.Exceptions
{
  public class HttpException : TGException
  {
    public HttpException()
    {
    }

    public HttpException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Protected serialization constructor that hands info and context to TGException.
    /// </summary>
    protected HttpException([NotNull] SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    public HttpException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
  }
}
