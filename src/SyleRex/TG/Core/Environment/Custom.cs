/*
 * Holds connection settings for a custom deployment: a salt, a portal address and one services
 * host from which four service endpoints are built on fixed ports. Each endpoint property builds a
 * new plain-http Uri on every read. A malformed host therefore throws only when an endpoint is
 * read, not in the constructor.
 */
#region Namespaces

using System;

#endregion

namespace SyleRex.TG.Core.Environment
{
    public class Custom : IEnvironment
    {
        #region Properties

        public string PortalAdress { get; private set; }
        public string Salt { get; private set; }

        public Uri Fingerprint
        {
            get { return new Uri("http://" + servicesAdress + ":8080"); }
        }

        public Uri Vault
        {
            get { return new Uri("http://" + servicesAdress + ":8070"); }
        }

        public Uri Vortex
        {
            get { return new Uri("http://" + servicesAdress + ":8060"); }
        }

        public Uri Sonar
        {
            get { return new Uri("http://" + servicesAdress + ":8050"); }
        }

        #endregion

        #region Constructors

        public Custom(string salt, string servicesAdress, string portalAdress)
        {
            this.servicesAdress = servicesAdress;
            PortalAdress = portalAdress;
            Salt = salt;
        }

        #endregion

        #region Public methods

        public EnvironmentEnum EnvironmentType
        {
            get { return EnvironmentEnum.CUSTOM; }
        }

        #endregion

        #region Private fields

        readonly string servicesAdress;

        #endregion
    }
}
