using System;
using System.Collections.Specialized;
using System.Configuration;
using Privitec.JalleBex;

/// <summary>
/// PrivitecViewer HTML5 emulation page
/// </summary>
namespace SCTerm
{
	public partial class _FVdefault:SCBasePage
	{
		/// <summary>
		/// Connects to the host and applies the configured pad character
		/// </summary>
		public override bool DoConnect(bool IsRefresh)
		{
			// Reads the padChar app setting; a missing key yields null.
			NameValueCollection appSettings = ConfigurationManager.AppSettings;
			bool success = base.DoConnect(IsRefresh);
			// Pad is applied even when the connect fails, and after it so the base connect cannot
			// override it.
			base.SetPad(appSettings.Get("padChar"), true);
			return success;	
		}

		/// <summary>
		/// Only forwards to the base class.
		/// </summary>
		public override bool Enter(String aidKey)
		{
			return base.Enter(aidKey);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
