// Stand-in link for the native engine channel of ValvoRa (014): the client side. ValvoRa gets the
// service's engine object from here (see IFVTermEngine.cs for the contract).
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Microsoft.Win32;

namespace FVTermLink
{
	public static class EngineLink
	{
		public const string ObjectUri = "FVTermEngine";
		public const string SettingsKey = @"SOFTWARE\Privitec\Viewer\Settings";
		public const string PortValue = "EnginePort";

		private static bool channelRegistered;
		private static IFVTermEngine engine;

		/// <summary>
		/// The engine port: the environment's FV_ENGINE_PORT (scripts/env.sh), else registry
		/// HKLM\SOFTWARE\Privitec\Viewer\Settings "EnginePort", else 18083; the service reads it the same way.
		/// </summary>
		public static int Port
		{
			get
			{
				int port;
				if (int.TryParse(Environment.GetEnvironmentVariable("FV_ENGINE_PORT"), out port))
					return port;
				try {
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SettingsKey)) {
						object v = key == null ? null : key.GetValue(PortValue);
						if (v != null)
							return Convert.ToInt32(v);
					}
				} catch (Exception) {
				}
				return 18083;
			}
		}

		public static string Url
		{
			get { return "tcp://127.0.0.1:" + Port + "/" + ObjectUri; }
		}

		/// <summary>
		/// The proxy of the service's engine object. Making it does not touch the network: the first
		/// call does, and throws (RemotingException or SocketException) when the service is down.
		/// </summary>
		public static IFVTermEngine Engine
		{
			get
			{
				lock (typeof(EngineLink)) {
					if (!channelRegistered) {
						IDictionary props = new Hashtable();
						props["name"] = "FVTermLinkClient";
						props["timeout"] = 120000;
						ChannelServices.RegisterChannel(new TcpClientChannel(props, null), false);
						channelRegistered = true;
					}
					if (engine == null)
						engine = (IFVTermEngine)Activator.GetObject(typeof(IFVTermEngine), Url);
					return engine;
				}
			}
		}
	}
}
