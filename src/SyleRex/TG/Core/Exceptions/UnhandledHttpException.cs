/*
 * HttpException variant with no parameterless constructor, so every instance carries a message and
 * optionally its inner exception.
 */
using System;
using JetBrains.Annotations;

namespace SyleRex.TG.Core.Exceptions
{
  public class UnhandledHttpException : HttpException
  {
    public UnhandledHttpException(string message)
        : base(message)
    {
    }

    public UnhandledHttpException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
  }
}
