/*
 * A HandledHttpException fixed to ExceptionCode.INVALID_VERSION, carrying the server failure list
 * supplied by the caller.
 */
using System.Collections.Generic;
using SyleRex.TG.Core.Model;

namespace SyleRex.TG.Core.Exceptions
{
  public class InvalidVaultVersionException : HandledHttpException
  {
    public InvalidVaultVersionException(List<ServerFail> Failures)
        : base(ExceptionCode.INVALID_VERSION, Failures)
    {
    }
  }
}
