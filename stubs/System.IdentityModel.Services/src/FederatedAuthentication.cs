// Stand-in for System.IdentityModel.Services 4.0.0.0, the WS-Federation sign-in API (Mono has none). Only
// the members 008 (FVExtensions.AZAdSignon) calls: the federation settings are read from the web app's
// web.config (configuration/system.identityModel.services/federationConfiguration/wsFederation: issuer,
// realm, reply, as CfgHelper writes them) and the sign-in request URL is built from them. No token is
// issued or checked here: sign-in itself happens at the configured issuer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using System.IdentityModel.Services.Configuration;

namespace System.IdentityModel.Services
{
	public static class FederatedAuthentication
	{
		/// <summary>The federation settings of the running web app (read from its web.config at each call).</summary>
		public static FederationConfiguration FederationConfiguration
		{
			get { return new FederationConfiguration(Path.Combine(HttpRuntime.AppDomainAppPath ?? ".", "web.config")); }
		}

		public static WSFederationAuthenticationModule WSFederationAuthenticationModule
		{
			get { return new WSFederationAuthenticationModule(FederationConfiguration.WsFederationConfiguration); }
		}
	}

	public class WSFederationAuthenticationModule
	{
		private readonly WsFederationConfiguration config;

		internal WSFederationAuthenticationModule(WsFederationConfiguration config)
		{
			this.config = config;
		}

		/// <summary>
		/// A wsignin1.0 request to the configured issuer for the configured realm; the context (wctx) carries
		/// rm (remember me), id and ru (the URL to return to after sign-in).
		/// </summary>
		public SignInRequestMessage CreateSignInRequest(string uniqueId, string returnUrl, bool rememberMeSet)
		{
			if (string.IsNullOrEmpty(config.Issuer))
				throw new InvalidOperationException("No wsFederation issuer is configured in web.config (system.identityModel.services).");
			SignInRequestMessage msg = new SignInRequestMessage(new Uri(config.Issuer));
			msg.SetParameter("wa", "wsignin1.0");
			if (!string.IsNullOrEmpty(config.Realm))
				msg.SetParameter("wtrealm", config.Realm);
			if (!string.IsNullOrEmpty(config.Reply))
				msg.SetParameter("wreply", config.Reply);
			msg.SetParameter("wctx", "rm=" + (rememberMeSet ? "1" : "0") + "&id=" + HttpUtility.UrlEncode(uniqueId ?? "")
				+ "&ru=" + HttpUtility.UrlEncode(returnUrl ?? ""));
			return msg;
		}
	}

	public class SignInRequestMessage
	{
		private readonly Uri baseUri;
		private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

		internal SignInRequestMessage(Uri baseUri)
		{
			this.baseUri = baseUri;
		}

		/// <summary>Sets (or replaces) one query parameter of the request.</summary>
		public void SetParameter(string parameter, string value)
		{
			int i = parameters.FindIndex(p => p.Key == parameter);
			if (i >= 0)
				parameters[i] = new KeyValuePair<string, string>(parameter, value);
			else
				parameters.Add(new KeyValuePair<string, string>(parameter, value));
		}

		/// <summary>The issuer's URL with the request's parameters as its query.</summary>
		public string RequestUrl
		{
			get
			{
				StringBuilder sb = new StringBuilder(baseUri.GetLeftPart(UriPartial.Path));
				sb.Append(string.IsNullOrEmpty(baseUri.Query) ? "?" : baseUri.Query + "&");
				sb.Append(string.Join("&", parameters.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value ?? ""))));
				return sb.ToString();
			}
		}
	}
}

namespace System.IdentityModel.Services.Configuration
{
	public class FederationConfiguration
	{
		private readonly WsFederationConfiguration wsFederation = new WsFederationConfiguration();

		internal FederationConfiguration(string webConfigPath)
		{
			XElement ws = null;
			if (File.Exists(webConfigPath))
			{
				XElement services = XDocument.Load(webConfigPath).Root.Element("system.identityModel.services");
				XElement fed = services == null ? null : services.Element("federationConfiguration");
				ws = fed == null ? null : fed.Element("wsFederation");
			}
			if (ws != null)
			{
				wsFederation.Issuer = (string)ws.Attribute("issuer");
				wsFederation.Realm = (string)ws.Attribute("realm");
				wsFederation.Reply = (string)ws.Attribute("reply");
			}
		}

		public WsFederationConfiguration WsFederationConfiguration
		{
			get { return wsFederation; }
		}
	}

	public class WsFederationConfiguration
	{
		public string Issuer { get; set; }
		public string Realm { get; set; }
		public string Reply { get; set; }
	}
}
