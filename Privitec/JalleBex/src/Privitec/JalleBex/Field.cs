using System;
using System.Runtime.Serialization.Json;

namespace Privitec.JalleBex
{
	/// <summary>
	/// INTERNAL FVTerm USE ONLY
	/// </summary>
	public struct Field
	{
		public int offset, length;
		public string text;

		public Field(int offset, int length, string text)
		{
			this.offset = offset;
			this.length = length;
			this.text = text;
		}

		public Field(string fldText)
		{
			// data must be in format elsewhere specified as part of FVTerm design
			// up to the caller to ensure this
			string[] flds = fldText.Split('\t');
			// An unparsable number leaves offset or length at zero instead of throwing.
			int.TryParse(flds[0], out offset);
			int.TryParse(flds[1], out length);
			// Fewer than three tab-separated parts throws here, and text after a third tab is
			// dropped.
			text = flds[2];
		}
	}
}
