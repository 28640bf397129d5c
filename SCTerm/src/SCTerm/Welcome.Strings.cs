namespace SCTerm
{
	// Welcome.aspx shows texts of the pass-through pages' string table.
	public partial class Welcome
	{
		protected static string TranslateResourceString(int id)
		{
			return SCBasePage.TranslateResourceString(id);
		}
	}
}
