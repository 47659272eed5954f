using System;
using System.Globalization;
using SolvoRio.Common.TaskUpdate;
using SolvoRio.Library.Other_DBComponents;
using SolvoRio.Library_Resources;

namespace TaskUpdateExample
{
	/// <summary>
	/// Does the host program's part: marks one activity of a job as done.
	/// Usage: TaskUpdateExample.exe BRANCH USER DOC_ID JOB_NO [AMOUNT]
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 4)
			{
				Console.Error.WriteLine("Usage: TaskUpdateExample.exe BRANCH USER DOC_ID JOB_NO [AMOUNT]");
				return 1;
			}

			GlobalParameter.BranchID = args[0];
			GlobalParameter.UserID = args[1];

			Other_DBMethods dbConnect = new Other_DBMethods();
			TaskUpdate_BaseClass taskUpdate = new TaskUpdate_BaseClass();

			bool result = (args.Length > 4)
				? taskUpdate.UpdateTaskActivities(dbConnect, args[2], args[3], double.Parse(args[4], CultureInfo.InvariantCulture))
				: taskUpdate.UpdateTaskActivities(dbConnect, args[2], args[3]);

			Console.WriteLine(result ? "Task activity updated." : "Task activity not updated.");
			return result ? 0 : 1;
		}
	}
}
