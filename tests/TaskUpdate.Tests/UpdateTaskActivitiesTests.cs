/*
 * Runs UpdateTaskActivities and GetTableRecords against the database named by the MSSQLConnection
 * app setting, and checks the results over separate SqlClient connections. Each test seeds its own
 * rows with AddDocument and Execute, then calls the update through Update, which closes any
 * message box the update opens and records its caption. It then reads SCHDTL and MainTask back
 * with Query. Parallel runs are turned off because the tests share GlobalParameter's static fields
 * and the database rows.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using SolvoRio.Common.TaskUpdate;
using SolvoRio.Library.Other_DBComponents;
using SolvoRio.Library_Resources;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaskUpdate.Tests
{
	/// <summary>
	/// The update job through the stand-in for SQL Server (stubs/start-db.sh must have run).
	/// Each test writes its own rows in the HRM template of the sample data.
	/// </summary>
	public class UpdateTaskActivitiesTests
	{
		private const string Branch = "TB";
		private const string User = "TSTUSR";

		public UpdateTaskActivitiesTests()
		{
			GlobalParameter.BranchID = Branch;
			GlobalParameter.UserID = User;
			// Deleting before inserting leaves exactly one account row for the user at the start
			// of each test, and the four-argument test expects that row's NAME in ASSIGN_TO.
			Execute("DELETE FROM dbo.UserAccount WHERE LoginID = @p0", User);
			Execute("INSERT INTO dbo.UserAccount (LoginID, NAME) VALUES (@p0, @p1)", User, "Test User");
		}

		[Fact]
		public void ThreeArgumentUpdateMarksScheduleRowDoneAndAddsMainTask()
		{
			AddDocument("TST01", true, true, "TSTJOB1");
			// This seeds a not-done row with activity code OLD and amount 75.25, which the
			// three-argument call must mark done while leaving the code and amount unchanged.
			Execute("INSERT INTO SCHDTL (JOB_NO, SUB_JOB, BRANCH, DOC_ID, ACT_CODE, STATUS, Amount) VALUES (@p0, '00', @p1, @p2, 'OLD', false, @p3)",
				"TSTJOB1", Branch, "TST01", 75.25);

			List<string> messages;
			Assert.True(Update(t => t.UpdateTaskActivities(new Other_DBMethods(), "TST01", "TSTJOB1"), out messages));
			Assert.Empty(messages);

			DataRow schedule = Query("SELECT * FROM SCHDTL WHERE JOB_NO = @p0", "TSTJOB1").Rows.Cast<DataRow>().Single();
			Assert.True((bool)schedule["STATUS"]);
			Assert.InRange((DateTime)schedule["COMPLETE_DATE"], DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
			Assert.Equal(User, schedule["COMPLETED_BYC"]);
			Assert.Equal(User, schedule["BY_USER"]);
			Assert.Equal("OLD", schedule["ACT_CODE"]);
			Assert.Equal(75.25m, schedule["Amount"]);

			DataRow mainTask = Query("SELECT * FROM MainTask WHERE JobNo = @p0", "TSTJOB1").Rows.Cast<DataRow>().Single();
			Assert.Equal("HRM", mainTask["CodeTemplate"]);
			// The MainTask description is expected to be copied from the HRM template header.
			Assert.Equal(Query("SELECT TPL_DESC FROM STPLHDR WHERE TPL_CODE = @p0", "HRM").Rows[0][0], mainTask["Description"]);
		}

		[Fact]
		public void FourArgumentUpdateInsertsScheduleRowAndKeepsOneMainTaskRow()
		{
			AddDocument("TST02", true, true, "TSTJOB2");
			// A MainTask row already exists for the job, so the update must keep it rather than
			// add a second one, as the Single call and the Description check below show.
			Execute("INSERT INTO MainTask (CodeTemplate, Description, JobNo, SubJob, Dateline) VALUES (@p0, @p1, @p2, '00', @p3)",
				"HRM", "Existing task", "TSTJOB2", new DateTime(2026, 1, 2));

			List<string> messages;
			Assert.True(Update(t => t.UpdateTaskActivities(new Other_DBMethods(), "TST02", "TSTJOB2", 99.5), out messages));
			Assert.Empty(messages);

			// Each expected value comes from the seeds: ACT_CODE, DESC1, DOC_DESC and PurchaseCode
			// from the TASK row, ACT_OPTION and ACT_PRIORITY from the STPLITEM row, ASSIGN_TO from
			// the user's NAME, and Amount from the 99.5 argument.
			DataRow schedule = Query("SELECT * FROM SCHDTL WHERE JOB_NO = @p0", "TSTJOB2").Rows.Cast<DataRow>().Single();
			Assert.Equal("TST02", schedule["DOC_ID"]);
			Assert.Equal(Branch, schedule["BRANCH"]);
			Assert.Equal("TACT", schedule["ACT_CODE"]);
			Assert.Equal("Test activity", schedule["DESC1"]);
			Assert.Equal("Test document", schedule["DOC_DESC"]);
			Assert.Equal("O", schedule["ACT_OPTION"]);
			Assert.Equal("2", schedule["ACT_PRIORITY"]);
			Assert.Equal("TP1", schedule["PurchaseCode"]);
			Assert.Equal("Test User", schedule["ASSIGN_TO"]);
			Assert.Equal(User, schedule["ASSIGN_TOC"]);
			Assert.Equal(99.5m, schedule["Amount"]);
			Assert.True((bool)schedule["STATUS"]);
			Assert.Equal("HRM", schedule["MainTask"]);

			DataRow mainTask = Query("SELECT * FROM MainTask WHERE JobNo = @p0", "TSTJOB2").Rows.Cast<DataRow>().Single();
			Assert.Equal("Existing task", mainTask["Description"]);
		}

		[Theory]
		[InlineData(false, true)]
		[InlineData(true, false)]
		public void DocumentMissingFromTemplateOrTaskShowsMessageAndWritesNothing(bool inTemplate, bool hasTask)
		{
			// Each case leaves out either the STPLITEM row or the TASK row, and either gap must
			// give one box captioned Task & Activities, a false result and no rows.
			AddDocument("TST03", inTemplate, hasTask, "TSTJOB3");

			List<string> messages;
			Assert.False(Update(t => t.UpdateTaskActivities(new Other_DBMethods(), "TST03", "TSTJOB3"), out messages));
			Assert.Equal(new[] { "Task & Activities" }, messages);

			Assert.Equal(0, Query("SELECT * FROM SCHDTL WHERE JOB_NO = @p0", "TSTJOB3").Rows.Count);
			Assert.Equal(0, Query("SELECT * FROM MainTask WHERE JobNo = @p0", "TSTJOB3").Rows.Count);
		}

		[Fact]
		public void GetTableRecordsReplacesEarlierRowsAndFailsOnBadQuery()
		{
			DataSet dataSet = new DataSet();
			Other_DBMethods dbConnect = new Other_DBMethods();

			// Loading STPLHDR under the same name must replace the STPLITEM table, so only
			// STPLHDR's rows and columns remain, and the Doc_ID check below shows that STPLITEM's
			// column is gone.
			Assert.True(dbConnect.GetTableRecords("Loaded", "SELECT * FROM STPLITEM", ref dataSet));
			Assert.True(dbConnect.GetTableRecords("Loaded", "SELECT * FROM STPLHDR", ref dataSet));
			Assert.Equal(Query("SELECT * FROM STPLHDR").Rows.Count, dataSet.Tables["Loaded"].Rows.Count);
			Assert.False(dataSet.Tables["Loaded"].Columns.Contains("Doc_ID"));

			Assert.False(dbConnect.GetTableRecords("Loaded", "SELECT * FROM NO_SUCH_TABLE", ref dataSet));
		}

		/// <summary>
		/// Runs the update with a timer that closes each message box it opens; messages gets their captions.
		/// </summary>
		private static bool Update(Func<TaskUpdate_BaseClass, bool> update, out List<string> messages)
		{
			List<string> captions = new List<string>();
			// This WinForms timer ticks through the thread's message loop, which a modal message
			// box keeps running, so the handler can close the box while the update waits on it.
			using (Timer timer = new Timer { Interval = 200 })
			{
				timer.Tick += (sender, e) =>
				{
					// The forms are copied to a list first, because closing a form changes
					// Application.OpenForms during the loop.
					foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
					{
						captions.Add(form.Text);
						form.Close();
					}
				};
				timer.Start();
				bool result = update(new TaskUpdate_BaseClass());
				messages = captions;
				return result;
			}
		}

		/// <summary>
		/// Clears the rows of the document and the job, then adds the document to the HRM template and TASK as asked.
		/// </summary>
		private static void AddDocument(string docId, bool inTemplate, bool hasTask, string jobNo)
		{
			// The deletes come first so that a rerun of a test starts from the same rows.
			Execute("DELETE FROM SCHDTL WHERE JOB_NO = @p0", jobNo);
			Execute("DELETE FROM MainTask WHERE JobNo = @p0", jobNo);
			Execute("DELETE FROM STPLITEM WHERE Doc_ID = @p0", docId);
			Execute("DELETE FROM TASK WHERE Doc_ID = @p0", docId);
			if (inTemplate)
				Execute("INSERT INTO STPLITEM (TPL_CODE, Doc_ID, Act_Option, Act_Priority) VALUES ('HRM', @p0, 'O', '2')", docId);
			if (hasTask)
				Execute("INSERT INTO TASK (Doc_ID, Act_Code, Desc1, Doc_Desc, PurchaseCode, Charge_Type) VALUES (@p0, 'TACT', 'Test activity', 'Test document', 'TP1', 'C')", docId);
		}

		private static SqlCommand Command(SqlConnection connection, string sql, object[] values)
		{
			SqlCommand command = new SqlCommand(sql, connection);
			// Values are bound in order as @p0, @p1 and so on, matching the names in the SQL
			// strings.
			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("@p" + i, values[i]);
			return command;
		}

		private static void Execute(string sql, params object[] values)
		{
			using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["MSSQLConnection"]))
			{
				connection.Open();
				Command(connection, sql, values).ExecuteNonQuery();
			}
		}

		private static DataTable Query(string sql, params object[] values)
		{
			using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["MSSQLConnection"]))
			{
				DataTable table = new DataTable();
				new SqlDataAdapter(Command(connection, sql, values)).Fill(table);
				return table;
			}
		}
	}
}
