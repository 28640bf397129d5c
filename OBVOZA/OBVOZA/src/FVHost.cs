namespace OBVOZA
{
	public class FVHost
	{
	  public string Name;
	  public string Protocol;
	  public string Address;

		/// <summary>
		/// Parameter names match the field names, so each assignment needs this. to reach the
		/// field.
		/// </summary>
		public FVHost(string Name, string Protocol, string Address)
		{
			// Set public properties to the values supplied.
			this.Name = Name;
			this.Protocol = Protocol;
			this.Address = Address;
		}
	}
}
