/*
 * Credentials failure for a locked vault version, with only parameterless and message
 * constructors.
 */
namespace SyleRex.TG.Core.Exceptions
{
  public class LockedVaultVersionException : CredentialsException
  {
    public LockedVaultVersionException()
    {
    }

    public LockedVaultVersionException(string message)
        : base(message)
    {
    }
  }
}
