/*
 * A HandledHttpException fixed to ExceptionCode.INVALID_TOKEN, carrying the server failure list
 * supplied by the caller.
 */
using System.Collections.Generic;
using SyleRex.TG.Core.Model;

namespace SyleRex.TG.Core.Exceptions
{
  public class InvalidTokenException : HandledHttpException
  {
    public InvalidTokenException(List<ServerFail> Failures)
        : base(ExceptionCode.INVALID_TOKEN, Failures)
    {
    }
  }
}
