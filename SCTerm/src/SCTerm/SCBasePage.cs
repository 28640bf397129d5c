using System;
using System.Web;
using Privitec.JalleBex;

namespace SCTerm
{
	/// <summary>
	/// Base of the pass-through pages: SCPage with the page texts, which come from the site's string
	/// table by number (the global resource file SCStrings, e.g. App_GlobalResources/SCStrings.resx,
	/// one entry per number, per language as ASP.NET picks it).
	/// </summary>
	public class SCBasePage : SCPage
	{
		/// <summary>
		/// The text with this number in the string table of the request's language; empty when the
		/// table or the entry is missing.
		/// </summary>
		public static string TranslateResourceString(int id)
		{
			try
			{
				return HttpContext.GetGlobalResourceObject("SCStrings", id.ToString()) as string ?? "";
			}
			catch (Exception)
			{
				return "";
			}
		}
	}
}
