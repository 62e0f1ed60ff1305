/*
 * Implements IEnvironment for production. The salt and portal address are set once by the
 * constructor through private setters. The four service endpoints are fixed strings, and
 * EnvironmentType reports PRODUCTION.
 */
using System;

namespace SyleRex.TG.Core.Environment
{
  public class Prod : IEnvironment
  {
    public Prod(string salt, string portalAdress)
    {
      PortalAdress = portalAdress;
      Salt = salt;
    }

    public string PortalAdress { get; private set; }

    /// <summary>
    /// Each getter builds a fresh Uri on every access rather than caching one.
    /// </summary>
    public Uri Fingerprint
    {
      get { return new Uri("https://fingerprint.backend.example"); }
    }

    public Uri Vault
    {
      get { return new Uri("https://vault.backend.example"); }
    }

    public Uri Vortex
    {
      get { return new Uri("https://vortex.backend.example"); }
    }

    public Uri Sonar
    {
      get { return new Uri("https://sonar.backend.example"); }
    }

    public string Salt { get; private set; }

    public EnvironmentEnum EnvironmentType
    {
      get { return EnvironmentEnum.PRODUCTION; }
    }
  }
}
