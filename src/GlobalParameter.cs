using System;

namespace SolvoRio.Library_Resources
{
	/// <summary>
	/// Values that the host program sets after its login and the task classes read.
	/// </summary>
	public static class GlobalParameter
	{
		public static string BranchID = "";
		public static string UserID = "";

		/// <summary>
		/// The blank date put in every date field of an empty record.
		/// </summary>
		public static readonly DateTime DefaultDate = new DateTime(1900, 1, 1);
	}
}
