using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using Xunit;
using static SCTerm.Tests.WebApp;

namespace SCTerm.Tests
{
	/// <summary>Print files of a session downloaded through the *.fvp handler (JalleBex.FVPrintHandler).</summary>
	[Collection("web app")]
	public class PrintTests
	{
		[Fact]
		public void PrintFileDownloadsOnceRenamed()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			Send("print/" + key + "/FVP0001.fvp");            // the session's print folder now exists
			string folder = Path.Combine(Root, "out", "ProgramData", "Privitec", "Viewer", "FVTermService", "Print", key);
			File.WriteAllText(Path.Combine(folder, "FVP0001.fvp"), "PRINTED PAGE");
			Assert.Contains("\"name\":\"FVP0001.fvp\"", Send("Macros/FlowMacros.aspx?action=getPrtFiles&sessionKey=" + key));
			Assert.Equal("PRINTED PAGE", Send("print/" + key + "/FVP0001.fvp"));
			Assert.True(File.Exists(Path.Combine(folder, "SFVP0001.fvp")));             // marked as served
			Assert.Equal("PRINTED PAGE", Send("print/" + key + "/FVP0001.fvp"));
			Assert.Contains("invalid or expired Session", Send("print/9_00000000/FVP0001.fvp"));
			Soap("TermClose", "sessionKey", key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void PrintDocOfAMacroWithoutHost()
		{
			new FVPrinting.FVPrintDoc(new ZendeTia.ServerMacro());
		}

		/// <summary>The print document of a macro without a host connection is collected without ending the process.</summary>
		[Fact]
		public void PrintDocWithoutHostIsFinalizedQuietly()
		{
			PrintDocOfAMacroWithoutHost();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}
}
