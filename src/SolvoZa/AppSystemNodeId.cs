using System;

namespace SolvoZa
{
	/// <summary>
	/// Ids of the nodes the program itself owns. md1_nodeid holds one of them; a new message row
	/// filed under Send may be sent (SetupMdbDataFromSrcMessage).
	/// </summary>
	public class AppSystemNodeId
	{
		public static Guid Send = new Guid("{850bbf1d-8383-43cd-b526-7a1f8e55eb85}");
	}
}
