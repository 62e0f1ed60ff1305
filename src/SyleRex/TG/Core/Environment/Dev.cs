/*
 * Implements IEnvironment for development. The salt and portal address come from the constructor
 * and cannot be changed afterwards, since their setters are private. The four service endpoints
 * are fixed strings, and EnvironmentType reports DEVELOPMENT.
 */
using System;

namespace SyleRex.TG.Core.Environment
{
  public class Dev : IEnvironment
  {
    public Dev(string salt, string portalAdress)
    {
      PortalAdress = portalAdress;
      Salt = salt;
    }

    public string PortalAdress { get; private set; }

    /// <summary>
    /// Each read builds a new Uri from the constant string, so no instance is shared between
    /// callers.
    /// </summary>
    public Uri Fingerprint
    {
      get { return new Uri("https://dev-fingerprint.backend.example"); }
    }

    public Uri Vault
    {
      get { return new Uri("https://dev-vault.backend.example"); }
    }

    public Uri Vortex
    {
      get { return new Uri("https://dev-vortex.backend.example"); }
    }

    public Uri Sonar
    {
      get { return new Uri("https://dev-sonar.backend.example"); }
    }

    public string Salt { get; private set; }

    public EnvironmentEnum EnvironmentType
    {
      get { return EnvironmentEnum.DEVELOPMENT; }
    }
  }
}
