/*
 * Gathers a terminal update's counters, cursor offset, screen size, row range, bell and msgWaiting
 * values, plus status, name, session and stream strings, into public fields that one constructor
 * copies unchanged.
 */
using System.Runtime.Serialization.Json;
using System.Web;

namespace Privitec.JalleBex
{
	/// <summary>
	/// Structure defining JSON <term> response tag
	/// </summary>
	public struct TermResp
	{
		public int hostWriteCount, pwc, csrOffset, screenRows, screenCols, topRow, bottomRow, bell, msgWaiting;
		public string status, screenName, msg, sessionKey, updStream, protocol, xferJson;

		/// <summary>
		/// All nine integers come before the seven strings, so callers must keep this exact order;
		/// swapping neighbours such as topRow and bottomRow still compiles.
		/// </summary>
		public TermResp(int hostWriteCount, int pwc, int csrOffset, int screenRows, int screenCols, int topRow, int bottomRow
			, int bell, int msgWaiting
			, string status, string screenName, string msg, string sessionKey, string updStream, string protocol, string xferJson)
		{
			this.hostWriteCount = hostWriteCount;
			this.pwc = pwc;
			this.csrOffset = csrOffset;
			this.screenRows = screenRows;
			this.screenCols = screenCols;
			this.topRow = topRow;
			this.bottomRow = bottomRow;
			this.bell = bell;
			this.msgWaiting = msgWaiting;
			this.screenName = screenName;
			this.status = status;
			this.msg = msg;
			this.sessionKey = sessionKey;
			this.updStream = updStream;
			this.protocol = protocol;
			this.xferJson = xferJson;
		}
	}
}
