/*
 * Credentials failure that records which CMFields value was missing alongside its message. The
 * property stays publicly settable after construction.
 */
using SyleRex.TG.Core.Credentials;

namespace SyleRex.TG.Core.Exceptions
{
  public class MissingCredentialsException : CredentialsException
  {
    public MissingCredentialsException(string message, CMFields credentialsType) : base(message)
    {
      CredentialsType = credentialsType;
    }

    public CMFields CredentialsType { get; set; }
  }
}
