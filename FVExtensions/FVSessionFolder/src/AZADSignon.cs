/*
 * Builds a WS-Federation sign-in URL that returns the user to a given path on the current host.
 */
using System;
using System.Web;
using Privitec.JalleBex;
using System.IdentityModel.Services;

namespace FVExtensions
{
    public class AZAdSignon
    {
      
        public static string AZSignon(HttpContext context, string callBackUrl)
        {
            // A null callback falls back to the application root.
            if (callBackUrl == null)
            {
                callBackUrl = "~/";
            }

            var config = FederatedAuthentication.FederationConfiguration.WsFederationConfiguration;
            // Prefixes scheme, host and port to the resolved app path, giving an absolute reply
            // address.
            string replyTo = context.Request.Url.GetLeftPart(UriPartial.Authority) + context.Response.ApplyAppPathModifier(callBackUrl);
            var msg = FederatedAuthentication.WSFederationAuthenticationModule.CreateSignInRequest(string.Empty, replyTo, false);
            // The realm comes from the WS-Federation configuration.
            msg.SetParameter("wtrealm", config.Realm);
            return msg.RequestUrl.ToString();
        }
    }
}
