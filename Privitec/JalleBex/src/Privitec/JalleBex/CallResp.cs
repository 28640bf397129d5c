/*
 * Bundles a call result's status, message, transfer text and two counters into public fields,
 * filled by one constructor that copies each argument unchanged.
 */
using System.Runtime.Serialization.Json;
using System.Web;

namespace Privitec.JalleBex
{
	/// <summary>
	/// Structure defining JSON <call> response tag
	/// </summary>
	public struct CallResp
	{
		public int hostWriteCount, pwc;
		public string status, msg, xferJson;

		/// <summary>
		/// Parameters put status and msg before the two counts, unlike the field declaration order.
		/// </summary>
		public CallResp(string status, string msg, int hostWriteCount, int pwc, string xferJson)
		{
			this.hostWriteCount = hostWriteCount;
			this.pwc = pwc;
			this.status = status;
			this.msg = msg;
			this.xferJson = xferJson;
		}
	}
}
