/*
 * Credentials failure for a JWT, with only parameterless and message constructors.
 */
namespace SyleRex.TG.Core.Exceptions
{
  public class InvalidJwtException : CredentialsException
  {
    public InvalidJwtException()
    {
    }

    public InvalidJwtException(string message)
        : base(message)
    {
    }
  }
}
