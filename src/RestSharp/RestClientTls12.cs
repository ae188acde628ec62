/*
 * A RestClient whose three constructors each call SetSecurityLevel after the base constructor, so
 * SSL 3 is turned off before the client is used.
 */
using System;
using System.Net;

namespace RestSharp
{
    public class RestClientTls12 : RestClient
    {
        /// <inheritdoc />
        public RestClientTls12() : base()
        {
            SetSecurityLevel();
        }

        /// <inheritdoc />
        public RestClientTls12(string baseUrl) : base(baseUrl)
        {
            SetSecurityLevel();
        }

        /// <inheritdoc />
        public RestClientTls12(Uri baseUrl) : base(baseUrl)
        {
            SetSecurityLevel();
        }

        /// <summary>
        /// SecurityProtocol is static on ServicePointManager, so this changes the setting for the
        /// whole process, not just this client. Repeated calls leave the same flags.
        /// </summary>
        private void SetSecurityLevel()
        {
            // Enable TLS 1.1 and TLS 1.2 in addition to the current protocols
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // The clear runs after the OR, so SSL 3 ends up off even if it was already set.
            ServicePointManager.SecurityProtocol &= ~SecurityProtocolType.Ssl3;
        }
    }
}
