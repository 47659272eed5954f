/*
 * Checks that the three Init methods of TaskUpdate_BaseClass return blank records. The activity
 * and manager records hold empty strings, false, zero amounts and GlobalParameter.DefaultDate,
 * while the general record takes its branch and both user fields from GlobalParameter and has
 * Status set to true.
 */
using System;
using SolvoRio.Common.TaskUpdate;
using SolvoRio.Library_Resources;
using Xunit;

namespace TaskUpdate.Tests
{
	public class InitFieldTests
	{
		[Fact]
		public void BlankRecordsHoldEmptyValuesAndDefaultDates()
		{
			// These are the values that the general record's Branch, Completed_BYC and By_User
			// must equal below.
			GlobalParameter.BranchID = "TB";
			GlobalParameter.UserID = "TSTUSR";
			TaskUpdate_BaseClass taskUpdate = new TaskUpdate_BaseClass();

			Entity_FieldName.TaskActivity_Field activity = taskUpdate.Init_TaskActivityField();
			Assert.Equal("", activity.Job_No);
			Assert.Equal("", activity.Doc_ID);
			Assert.Equal("", activity.Main_Task);
			Assert.False(activity.Status);
			Assert.Equal(0m, activity.Amount);
			Assert.Equal(0m, activity.Retain_Charge);
			Assert.Equal(GlobalParameter.DefaultDate, activity.Sch_Date);
			Assert.Equal(GlobalParameter.DefaultDate, activity.Complete_Date);
			Assert.Equal(GlobalParameter.DefaultDate, activity.Update_Date);

			Entity_FieldName.TaskManager_Field manager = taskUpdate.Init_TaskManagerField();
			Assert.Equal("", manager.CodeTemplate);
			Assert.Equal("", manager.Job_No);
			Assert.Equal(GlobalParameter.DefaultDate, manager.Dateline);

			Entity_FieldName.General_Field general = taskUpdate.Init_GeneralField();
			Assert.Equal("TB", general.Branch);
			Assert.Equal("TSTUSR", general.Completed_BYC);
			Assert.Equal("TSTUSR", general.By_User);
			Assert.True(general.Status);
		}
	}
}
