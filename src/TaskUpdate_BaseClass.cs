/*
 * Saves one completed activity row in SCHDTL and its main-task row in MainTask for a job and
 * document, using template, task, schedule, user-account and main-task rows loaded into one shared
 * DataSet. Each public UpdateTaskActivities call stores its arguments in fields, then runs four
 * steps in order: load the tables, merge their values into General_Info, save the SCHDTL row, then
 * save the MainTask row. The first step that fails stops the chain, and the call returns false.
 * Both save steps read only General_Info, and they share one SqlDataAdapter whose commands are
 * rebuilt for each table just before it is written. Problems the steps detect or catch are shown
 * in message boxes and become a false result.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

using SolvoRio.Library;
using SolvoRio.Library.Other_DBComponents;
using SolvoRio.Library_Resources;

namespace SolvoRio.Common.TaskUpdate
{	
	public class TaskUpdate_BaseClass
	{
		/// <summary>
		/// One adapter serves both saves, so its insert, update and delete commands are replaced
		/// for each table right before that table's Update call.
		/// </summary>
		private SqlDataAdapter DBSQLAdapter = new SqlDataAdapter();
		/// <summary>
		/// Replaced by the caller's object at the start of each UpdateTaskActivities call; it runs
		/// the loading queries and supplies the SqlConnection that the adapter commands use.
		/// </summary>
		private Other_DBMethods DBConnect = new Other_DBMethods();
		/// <summary>
		/// Shared store for every loaded table, keyed by the names in the Table_ fields;
		/// validation, merging and both saves read and change rows in it.
		/// </summary>
		private DataSet DBDataset = new DataSet();

		private string Table_Task = "TASK";
		private string Table_MainTask = "MainTask";
		private string Table_Schdtl = "SCHDTL";
		private string Table_STPLITEM = "STPLITEM";
		private string Table_STPLHDR = "STPLHDR";
		private string Table_TplTask = "TplTask";
		private string Table_UserAccount = "UserAccount";

		/// <summary>
		/// Database name used to reach UserAccount as &lt;name&gt;.dbo.UserAccount; if the
		/// O_TableDB setting is absent, string.Format turns the null into an empty string.
		/// </summary>
		private string Ref_Table = string.Format("{0}", ConfigurationSettings.AppSettings["O_TableDB"]);

		private string Doc_ID = "";
		private string Job_No = "";
		/// <summary>
		/// Never reassigned, so every query, filter and saved row uses sub-job 00.
		/// </summary>
		private string Sub_Job = "00";
		/// <summary>
		/// Copied from GlobalParameter when the object is built; later changes to the global values
		/// do not reach an existing instance.
		/// </summary>
		private string BranchID = GlobalParameter.BranchID;
		private string User_ID = GlobalParameter.UserID;
		
		/// <summary>
		/// Caller-supplied amount; 0 means keep the amount already stored on the schedule row.
		/// </summary>
		private double Amount = 0;
		/// <summary>
		/// Filled by AssignGeneralInfo and read column by column by both SaveTableRow methods.
		/// </summary>
		private Entity_FieldName.General_Field General_Info = new Entity_FieldName.General_Field();
		private Entity_FieldName.TaskManager_Field MainTask_Info = new Entity_FieldName.TaskManager_Field();
		private Entity_FieldName.TaskActivity_Field Activities_Info = new Entity_FieldName.TaskActivity_Field();

		public TaskUpdate_BaseClass()
		{
		}
		/// <summary>
		/// Update Task & Activities
		/// </summary>
		/// <param name="sDBConnect"></param>
		/// <param name="sDoc_ID"></param>
		/// <param name="sJob_No"></param>
		/// <returns></returns>
		public bool UpdateTaskActivities(Other_DBMethods sDBConnect, string sDoc_ID, string sJob_No)
		{

			// The steps below read these fields, not parameters, so they must be set before
			// LoadTableRecord runs; a null argument throws at Trim, before anything is loaded.
			DBConnect = sDBConnect;
			Doc_ID = sDoc_ID.Trim();
			Job_No = sJob_No.Trim();


			// Merging needs the loaded tables, and the activity row is saved before the main-task
			// row, so a failed activity save leaves MainTask unwritten.
			bool Result = LoadTableRecord();

			if (!Result)
				return false;

			Result = AssignGeneralInfo();
			if (!Result)
				return false;

			Result = Update_TaskActivity();
			if (!Result)
				return false;

			Result = Update_TaskManager();
			if (!Result)
				return false;

			return true;
		}
		/// <summary>
		/// Update Task & Activities
		/// </summary>
		/// <param name="sDBConnect"></param>
		/// <param name="sDoc_ID"></param>
		/// <param name="sJob_No"></param>
		/// <returns></returns>
		public bool UpdateTaskActivities(Other_DBMethods sDBConnect, string sDoc_ID, string sJob_No, double sAmount)
		{

			DBConnect = sDBConnect;
			Doc_ID = sDoc_ID.Trim();
			Job_No = sJob_No.Trim();
			// Same steps as the three-argument overload; the only difference is this amount, which
			// replaces the stored schedule amount when it is not 0.
			Amount = sAmount;


			bool Result = LoadTableRecord();

			if (!Result)
				return false;

			Result = AssignGeneralInfo();
			if (!Result)
				return false;

			Result = Update_TaskActivity();
			if (!Result)
				return false;

			Result = Update_TaskManager();
			if (!Result)
				return false;

			return true;
		}

		/// <summary>
		/// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. it's
		/// becomes it''s; null yields an empty string.
		/// </summary>
		private static string QuoteValue(string value)
		{
			return (value == null) ? "" : value.Replace("'", "''");
		}

		/// <summary>
		/// Runs five queries into DBDataset, each kept under the name later code looks it up by,
		/// and stops at the first failure with a message naming that table. Only after all five
		/// succeed does it check that template and task rows exist.
		/// </summary>
		private bool LoadTableRecord()
		{
			string strSQL = "";
		
			// The TPL_CODE filter is fixed to one template, so only documents
			// listed under that template can pass validation.
			strSQL = "Select H.*, I.* FROM " + this.Table_STPLHDR
				+ " AS H INNER JOIN " + this.Table_STPLITEM + " AS I ON H.TPL_CODE = I.TPL_CODE WHERE I.Doc_ID = '" + QuoteValue(this.Doc_ID) + "' AND I.TPL_CODE = 'HRM'";

			// The joined header and item rows are kept under TplTask, not under either source
			// table's name; later code reads TPL_CODE, TPL_DESC, Act_Option and Act_Priority from
			// its first row.
			bool Result = DBConnect.GetTableRecords(Table_TplTask, strSQL, ref DBDataset);
			if (!Result)
			{
				MessageBox.Show("Fail to load table : " + this.Table_TplTask, "Task & Activities", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}

			// Only the first TASK row is read, as a source of values when no schedule row exists
			// yet.
			strSQL = "SELECT * FROM " + this.Table_Task + " WHERE Doc_ID = '" + QuoteValue(this.Doc_ID) + "'";

			Result = DBConnect.GetTableRecords(Table_Task, strSQL, ref DBDataset);
			if (!Result)
			{
				MessageBox.Show("Fail to load table : " + this.Table_Task, "Task & Activities", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}

			// Selects the existing schedule entry for this job, sub-job, document and branch;
			// whether a row comes back decides between updating it and inserting a new one.
			strSQL = "SELECT * FROM " + this.Table_Schdtl + " WHERE Job_No = '" + QuoteValue(this.Job_No) + "' AND Sub_Job = '" + QuoteValue(this.Sub_Job)
				+ "' AND Doc_ID = '" + QuoteValue(this.Doc_ID) + "' AND BRANCH = '" + QuoteValue(this.BranchID) + "'";

			Result = DBConnect.GetTableRecords(Table_Schdtl, strSQL, ref DBDataset);
			if (!Result)
			{
				MessageBox.Show("Fail to load table : " + this.Table_Schdtl, "Task & Activities", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}

			// Current user's account, used only to fill Assign_To with the NAME column when a new
			// schedule entry is built; LTRIM lets a stored login with leading spaces still match.
			strSQL = "SELECT * FROM " + this.Ref_Table + ".dbo." + this.Table_UserAccount + " WHERE LTRIM(LoginID) = '" + QuoteValue(this.User_ID) + "'";
			Result = DBConnect.GetTableRecords(Table_UserAccount, strSQL, ref DBDataset);
			if (!Result)
			{
				MessageBox.Show("Fail to load table : " + this.Table_UserAccount, "Task & Activities", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}	

			// All main-task rows for this job and sub-job; AssignGeneralInfo and
			// Update_TaskManager then filter them in memory by template code.
			strSQL = "SELECT * FROM " + this.Table_MainTask + " WHERE JobNo = '" + QuoteValue(this.Job_No) + "' AND SubJob = '" + QuoteValue(this.Sub_Job) + "'";
			Result = DBConnect.GetTableRecords(Table_MainTask, strSQL, ref DBDataset);
			if (!Result)
			{
				MessageBox.Show("Fail to load table : " + this.Table_MainTask, "Task & Activities", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}	

			// Empty SCHDTL, UserAccount or MainTask results are allowed; only template and task
			// rows are required.
			Result = ValidateRecordTable();
			if (!Result)
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Both the template join and TASK must have at least one row, because AssignGeneralInfo
		/// reads Rows[0] of each without checking.
		/// </summary>
		private bool ValidateRecordTable()
		{
			if (!(DBDataset.Tables[this.Table_TplTask].Rows.Count > 0 && DBDataset.Tables[this.Table_Task].Rows.Count > 0))
			{
				MessageBox.Show("Activities(" + Doc_ID + ") for this Job(" + Job_No + ") is not available!", "Task & Activities", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds General_Info in three layers: defaults from Init_GeneralField, then activity
		/// fields from the existing schedule row or, when there is none, from TASK, the template
		/// header and the user account, then main-task fields from a matching MainTask row or from
		/// the template header. Any exception, such as a missing column, is shown and yields false.
		/// </summary>
		private bool AssignGeneralInfo()
		{
			try
			{
				General_Info = Init_GeneralField();

				DataRow drTask = DBDataset.Tables[this.Table_Task].Rows[0];
				DataRow drTplHdr = DBDataset.Tables[this.Table_TplTask].Rows[0];
				
				// An existing schedule row wins, so its stored values carry over, apart from
				// fields this method leaves at their defaults, such as status and completion data.
				if (DBDataset.Tables[this.Table_Schdtl].Rows.Count > 0)
				{
					DataRow drActivites = DBDataset.Tables[this.Table_Schdtl].Rows[0];

					General_Info.Act_Code = drActivites["Act_Code"].ToString().Trim();
					General_Info.Desc1 = drActivites["Desc1"].ToString().Trim();
					General_Info.Act_Option = drActivites["Act_Option"].ToString().Trim();
					General_Info.Act_Priority = drActivites["Act_Priority"].ToString().Trim();
					General_Info.Doc_Desc = drActivites["Doc_Desc"].ToString().Trim();
					General_Info.Assign_To = drActivites["Assign_To"].ToString().Trim();
					General_Info.Assign_Toc = drActivites["Assign_Toc"].ToString().Trim();
					General_Info.ChargeToBill = drActivites["ChargeToBill"].ToString().Trim();
					General_Info.Remark = drActivites["Remark"].ToString().Trim();
					General_Info.Curr = drActivites["Currency"].ToString().Trim();
					General_Info.Rate = (drActivites["Rate"].ToString().Trim() == "") ? 0 : System.Convert.ToDouble(drActivites["Rate"]);
					General_Info.Amount = (drActivites["Amount"].ToString().Trim() == "") ? 0 : System.Convert.ToDouble(drActivites["Amount"]);
					// A stored 80 with Amount 150 saves 150; a stored 80 with Amount 0 keeps 80.
					General_Info.Amount = (this.Amount == 0) ? General_Info.Amount : this.Amount;
					General_Info.PurchaseCode = drActivites["PurchaseCode"].ToString().Trim();
					General_Info.Charge_Type = drActivites["Charge_Type"].ToString().Trim();
					General_Info.OC_Ref_No = drActivites["OC_Ref_No"].ToString().Trim();
					General_Info.RefNo = drActivites["RefNo"].ToString().Trim();
					General_Info.RefComNo = drActivites["RefComNo"].ToString().Trim();
					General_Info.StatusDoc = drActivites["StatusDoc"].ToString().Trim();
					General_Info.SubKey = drActivites["SubKey"].ToString().Trim();
					// May be replaced below by the main-task lookup.
					General_Info.MainTask =  drActivites["MainTask"].ToString().Trim();
				}
				else
				{
					// Description and codes come from TASK, option and priority from the template
					// header, and the assignee is the current user.
					General_Info.Act_Code = drTask["Act_Code"].ToString().Trim();
					General_Info.Desc1 = drTask["Desc1"].ToString().Trim();
					General_Info.Act_Option = drTplHdr["Act_Option"].ToString().Trim();
					General_Info.Act_Priority = drTplHdr["Act_Priority"].ToString().Trim();
					General_Info.Doc_Desc = drTask["Doc_Desc"].ToString().Trim();
					// When no UserAccount row matches, GetDataRow returns an empty detached row
					// whose NAME is DBNull, so Assign_To becomes an empty string rather than
					// throwing.
					General_Info.Assign_To = this.GetDataRow(
						DBDataset.Tables[this.Table_UserAccount], "LoginID = '" + this.User_ID + "'")["NAME"].ToString().Trim();
					General_Info.Assign_Toc = this.User_ID;
					// For a new schedule entry the amount comes only from the caller, so the
					// three-argument overload leaves it at 0.
					General_Info.Amount = this.Amount;
					General_Info.PurchaseCode = drTask["PurchaseCode"].ToString().Trim();
					General_Info.Charge_Type = drTask["Charge_Type"].ToString().Trim();
				}

				// Looks for a loaded main-task row whose template code equals the template
				// header's TPL_CODE.
				DataRow[] drMainTaskRows = DBDataset.Tables[this.Table_MainTask].Select("CodeTemplate = '" + drTplHdr["TPL_CODE"].ToString().Trim() + "'");
				if (drMainTaskRows.Length > 0)
				{
					if (drMainTaskRows[0]["CodeTemplate"].ToString().Trim() != "")
					{
						this.General_Info.MainTask = drMainTaskRows[0]["CodeTemplate"].ToString().Trim();
						this.General_Info.CodeTemplate = drMainTaskRows[0]["CodeTemplate"].ToString().Trim();
					}
					General_Info.Description = drMainTaskRows[0]["Description"].ToString().Trim();
					// A NULL or blank Dateline falls back to the current time.
					General_Info.Dateline = (drMainTaskRows[0]["Dateline"].ToString().Trim() == "") ? System.DateTime.Now : System.Convert.ToDateTime(drMainTaskRows[0]["Dateline"]);
				}
				else
				{
					// Without a main-task row, a non-blank TPL_CODE becomes both MainTask and
					// CodeTemplate; a blank one keeps MainTask as set above and copies it into
					// CodeTemplate.
					this.General_Info.MainTask = (drTplHdr["TPL_CODE"].ToString().Trim() == "") ? this.General_Info.MainTask : drTplHdr["TPL_CODE"].ToString().Trim();
					this.General_Info.CodeTemplate = (drTplHdr["TPL_CODE"].ToString().Trim() == "") ? this.General_Info.MainTask : drTplHdr["TPL_CODE"].ToString().Trim();
					General_Info.Description = drTplHdr["TPL_DESC"].ToString().Trim();
					General_Info.Dateline = System.DateTime.Now;
				}


			}
			catch (Exception Fault)
			{
				MessageBox.Show(Fault.Source + "\n" + Fault.Message, "Task & Activities", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the first row matching the filter, or a new row of the same table when none
		/// match; that new row is never added to the table, and its columns hold their default
		/// values, DBNull unless a column defines one.
		/// </summary>
		private DataRow GetDataRow(DataTable dtTable, string Filter)
		{
			DataRow drRow;
			DataRow[] drRows = dtTable.Select(Filter);
			if (drRows.Length > 0)
			{
				drRow = drRows[0];
			}
			else
			{
				drRow = dtTable.NewRow();
			}
			return drRow;
		}

		/// <summary>
		/// Saves one MainTask row keyed by job, sub-job and template code: a matching loaded row is
		/// changed in place and sent as an update, otherwise a new row is added and sent as an
		/// insert. Returns true only when the adapter write succeeds.
		/// </summary>
		private bool Update_TaskManager()
		{
			bool Result = false;
			DataRow drTaskManager = null;

			try
			{
				//Main Task
				string sSQL = "JobNo = '" + this.General_Info.Job_No + "'" 
					+ " AND SubJob = '" + this.General_Info.Sub_Job + "'" 
					+ " AND CodeTemplate = '" + this.General_Info.CodeTemplate + "'";
				// The filter values come from General_Info, so this must run after
				// AssignGeneralInfo has set CodeTemplate.
				DataRow[] drMainTask = DBDataset.Tables[this.Table_MainTask].Select(sSQL);
				if (drMainTask.Length > 0)
				{
					drTaskManager = drMainTask[0];
					this.SaveTableRow_TaskManager(drTaskManager);
				}
				else
				{
					// The row is filled before Rows.Add, so it enters the table complete and in
					// the Added state, which the adapter sends as an INSERT.
					drTaskManager = DBDataset.Tables[this.Table_MainTask].NewRow();
					this.SaveTableRow_TaskManager(drTaskManager);
					DBDataset.Tables[this.Table_MainTask].Rows.Add(drTaskManager);
				}
				
				if (!UpdateTaskManagerDBAdapter())
				{
					MessageBox.Show("Fail to save MainTask!", "Task & Activities", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					Result = false;
				}
				else
				{
					Result = true;
				}
			}
			catch (Exception Fault)
			{
				// An exception here leaves Result false, so the caller stops.
				MessageBox.Show(Fault.Source + "\n" + Fault.Message, "Update Main Task", MessageBoxButtons.OK, MessageBoxIcon.Stop);	
			}
			return Result;

		}
		/// <summary>
		/// Copies the main-task fields of General_Info into a row; the same method serves new and
		/// existing rows.
		/// </summary>
		private void SaveTableRow_TaskManager(DataRow dr)
		{
			dr["CodeTemplate"] = this.General_Info.CodeTemplate;
			dr["Description"] = this.General_Info.Description;
			dr["JobNo"] = this.General_Info.Job_No;
			dr["SubJob"] = this.General_Info.Sub_Job;
			dr["Dateline"] = this.General_Info.Dateline;
		
		}
		/// <summary>
		/// The commands must be in place before Update; AcceptChanges then marks the written rows
		/// unchanged so a later Update on this DataSet does not send them again. A failure is shown
		/// and returns false, skipping AcceptChanges.
		/// </summary>
		private bool UpdateTaskManagerDBAdapter()
		{
			bool Result = false;

			try
			{
				this.SetTaskManagerDBSQLCommand();
				this.DBSQLAdapter.Update(this.DBDataset, this.Table_MainTask);
				this.DBDataset.Tables[this.Table_MainTask].AcceptChanges();
				
				Result = true;
			}
			catch (Exception Fault)
			{
				MessageBox.Show(Fault.Source + "\n" + Fault.Message, "Update Main Task Adapter", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			return Result;

		}
		/// <summary>
		/// Rebuilds the insert, update and delete commands for MainTask on the shared adapter,
		/// replacing the SCHDTL commands set earlier in the same run.
		/// </summary>
		private void SetTaskManagerDBSQLCommand()
		{
			SqlCommand command = new SqlCommand();

			command.CommandText = "INSERT INTO " + this.Table_MainTask 
				+ " (CodeTemplate, Description, JobNo, SubJob, Dateline)"
				+ " VALUES (@CodeTemplate, @Description, @JobNo, @SubJob, @Dateline)";
			// Each command gets its own parameter objects, because a SqlParameter can belong to
			// only one parameter collection at a time.
			SetTaskManagerDBParameter(ref command);
			this.DBSQLAdapter.InsertCommand = command;

			command = new SqlCommand();
			command.CommandText = "UPDATE " + this.Table_MainTask + " SET Description = @Description, SubJob = @SubJob"
					+ " WHERE (JobNo = @originalJobNo AND SubJob = @originalSubJob AND CodeTemplate = @originalCodeTemplate)";
			SetTaskManagerDBParameter(ref command);
			this.DBSQLAdapter.UpdateCommand = command;	

			command = new SqlCommand();
			command.CommandText = "DELETE FROM " + this.Table_MainTask 
					+ " WHERE (JobNo = @originalJobNo AND SubJob = @originalSubJob AND CodeTemplate = @originalCodeTemplate)";
			SetTaskManagerDBParameter(ref command);
			this.DBSQLAdapter.DeleteCommand = command;

		}
		/// <summary>
		/// Binds the command to the caller's connection and maps each parameter to a DataRow column
		/// through its source-column argument, so the adapter takes values from each row it writes.
		/// The same full set goes on every command, whether or not its text uses each name.
		/// </summary>
		private void SetTaskManagerDBParameter(ref SqlCommand cmd)
		{
			cmd.Parameters.Clear();
			cmd.Connection = this.DBConnect.MSSQLConnection;
			cmd.CommandType = CommandType.Text;

			cmd.Parameters.Add(new SqlParameter("@CodeTemplate", SqlDbType.NVarChar, 6, "CodeTemplate"));
			cmd.Parameters.Add(new SqlParameter("@Description", SqlDbType.NVarChar, 35, "Description"));
			cmd.Parameters.Add(new SqlParameter("@JobNo", SqlDbType.NVarChar, 15, "JobNo"));
			cmd.Parameters.Add(new SqlParameter("@SubJob", SqlDbType.NVarChar, 2, "SubJob"));
			cmd.Parameters.Add(new SqlParameter("@Dateline", SqlDbType.DateTime, 10, "Dateline"));
			cmd.Parameters.Add(new SqlParameter("@originalCodeTemplate", SqlDbType.NVarChar, 6, "CodeTemplate"));
			cmd.Parameters.Add(new SqlParameter("@originalJobNo", SqlDbType.NVarChar, 15, "JobNo"));
			cmd.Parameters.Add(new SqlParameter("@originalSubJob", SqlDbType.NVarChar, 2, "SubJob"));

		}
		
		
		/// <summary>
		/// Saves the schedule row: the first loaded SCHDTL row is overwritten from General_Info, or
		/// a new row is added when none was loaded, and then the adapter writes it.
		/// </summary>
		private bool Update_TaskActivity()
		{
			bool Result = false;
			DataRow drTaskActivity = null;
			try
			{
				// LoadTableRecord filtered SCHDTL by job, sub-job, document and branch, so Rows[0]
				// is the entry for this document.
				if (this.DBDataset.Tables[this.Table_Schdtl].Rows.Count > 0)
				{
					drTaskActivity = this.DBDataset.Tables[this.Table_Schdtl].Rows[0];
					this.SaveTableRow_TaskActivity(drTaskActivity);
				}
				else
				{
					drTaskActivity = this.DBDataset.Tables[this.Table_Schdtl].NewRow();
					this.SaveTableRow_TaskActivity(drTaskActivity);
					this.DBDataset.Tables[this.Table_Schdtl].Rows.Add(drTaskActivity);
				}
				
				if (!UpdateTaskActivityDBAdapter())
				{
					MessageBox.Show("Fail to save Task Activity!", "Task & Activities", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					Result = false;
				}
				else
				{
					Result = true;
				}
			}
			catch (Exception Fault)
			{
				MessageBox.Show(Fault.Source + "\n" + Fault.Message, "Update Task Activity", MessageBoxButtons.OK, MessageBoxIcon.Stop);	
			}
			return Result;

		}
		/// <summary>
		/// Writes every column from General_Info, so an existing row has all its values replaced,
		/// including STATUS, COMPLETE_DATE, COMPLETED_BYC, BY_USER and UpdateDate.
		/// </summary>
		private void SaveTableRow_TaskActivity(DataRow dr)
		{
			dr["JOB_NO"] = this.General_Info.Job_No;
			dr["SUB_JOB"] = this.General_Info.Sub_Job;
			dr["BRANCH"] = this.General_Info.Branch;
			dr["SCH_DATE"] = this.General_Info.SCH_Date;
			dr["ACT_CODE"] = this.General_Info.Act_Code;
			dr["DESC1"] = this.General_Info.Desc1;
			dr["ACT_OPTION"] = this.General_Info.Act_Option;
			dr["ACT_PRIORITY"] = this.General_Info.Act_Priority;
			dr["DOC_ID"] = this.General_Info.Doc_ID;
			dr["DOC_DESC"] = this.General_Info.Doc_Desc;
			dr["ASSIGN_TOC"] = this.General_Info.Assign_Toc;
			dr["ASSIGN_TO"] = this.General_Info.Assign_To;
			dr["STATUS"] = this.General_Info.Status;
			dr["COMPLETE_DATE"] = this.General_Info.Complete_Date;
			dr["COMPLETED_BYC"] = this.General_Info.Completed_BYC;
			dr["COMPLETED_BY"] = this.General_Info.Completed_By;
			dr["BY_USER"] = this.General_Info.By_User;
			dr["ChargeToBill"] = this.General_Info.ChargeToBill;
			dr["Remark"] = this.General_Info.Remark;
			dr["UpdateDate"] = this.General_Info.UpdateDate;
			dr["Currency"] = this.General_Info.Curr;
			dr["Rate"] = this.General_Info.Rate;
			dr["Amount"] = this.General_Info.Amount;
			dr["PurchaseCode"] = this.General_Info.PurchaseCode;
			dr["Charge_Type"] = this.General_Info.Charge_Type;
			dr["OC_REF_NO"] = this.General_Info.OC_Ref_No;
			dr["REFNO"] = this.General_Info.RefNo;
			dr["REFCOMNO"] = this.General_Info.RefComNo;
			dr["STATUSDOC"] = this.General_Info.StatusDoc;
			dr["SUBKEY"] = this.General_Info.SubKey;
			// HDR_REF_NO and Retain_Charges are reset to empty and 0 on every save.
			dr["HDR_REF_NO"] = "";
			dr["MainTask"] = this.General_Info.MainTask;
			dr["Retain_Charges"] = 0;
		
		}
		/// <summary>
		/// SetTaskActivityDBSQLCommand must run first, since the shared adapter still holds
		/// whatever commands were last set on it.
		/// </summary>
		private bool UpdateTaskActivityDBAdapter()
		{
			bool Result = false;

			try
			{
				SetTaskActivityDBSQLCommand();
				DBSQLAdapter.Update(DBDataset, Table_Schdtl);
				this.DBDataset.Tables[this.Table_Schdtl].AcceptChanges();
				
				Result = true;
			}
			catch (Exception Fault)
			{
				MessageBox.Show(Fault.Source + "\n" + Fault.Message, "Update Task Activity Adapter", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			return Result;

		}
		/// <summary>
		/// Replaces the shared adapter's commands with SCHDTL ones; the UPDATE and DELETE find rows
		/// by job, sub-job, document and branch, the same four keys LoadTableRecord used to select
		/// the row.
		/// </summary>
		private void SetTaskActivityDBSQLCommand()
		{
			SqlCommand command = new SqlCommand();

			command.CommandText = "INSERT INTO " + this.Table_Schdtl 
				+ " (JOB_NO, SUB_JOB, BRANCH, SCH_DATE, ACT_CODE, DESC1, ACT_OPTION, ACT_PRIORITY, DOC_ID, DOC_DESC, ASSIGN_TOC, ASSIGN_TO, STATUS, COMPLETE_DATE, COMPLETED_BYC, COMPLETED_BY, BY_USER, ChargeToBill, Remark, UpdateDate, Currency, Rate, Amount, PurchaseCode, Charge_Type, OC_REF_NO, REFNO, REFCOMNO, STATUSDOC, SUBKEY, HDR_REF_NO, MainTask, Retain_Charges) VALUES (@JOB_NO, @SUB_JOB, @BRANCH, @SCH_DATE, @ACT_CODE, @DESC1, @ACT_OPTION, @ACT_PRIORITY, @DOC_ID, @DOC_DESC, @ASSIGN_TOC, @ASSIGN_TO, @STATUS, @COMPLETE_DATE, @COMPLETED_BYC, @COMPLETED_BY, @BY_USER, @ChargeToBill, @Remark, @UpdateDate, @Currency, @Rate, @Amount, @PurchaseCode, @Charge_Type, @OC_REF_NO, @REFNO, @REFCOMNO, @STATUSDOC, @SUBKEY, @HDR_REF_NO, @MainTask, @Retain_Charges)";
			SetTaskActivityDBParameter(ref command);
			this.DBSQLAdapter.InsertCommand = command;

			command = new SqlCommand();
			command.CommandText = "UPDATE " + this.Table_Schdtl + " SET JOB_NO = @JOB_NO, SUB_JOB = @SUB_JOB, BRANCH = @BRANCH, SCH_DATE = @SCH_DATE, ACT_CODE = @ACT_CODE, DESC1 = @DESC1, ACT_OPTION = @ACT_OPTION, ACT_PRIORITY = @ACT_PRIORITY, DOC_ID = @DOC_ID, DOC_DESC = @DOC_DESC, ASSIGN_TOC = @ASSIGN_TOC, ASSIGN_TO = @ASSIGN_TO, STATUS = @STATUS, COMPLETE_DATE = @COMPLETE_DATE, COMPLETED_BYC = @COMPLETED_BYC, COMPLETED_BY = @COMPLETED_BY, BY_USER = @BY_USER, ChargeToBill = @ChargeToBill, Remark = @Remark, UpdateDate = @UpdateDate, Currency = @Currency, Rate = @Rate, Amount = @Amount, PurchaseCode = @PurchaseCode, Charge_Type = @Charge_Type, OC_REF_NO = @OC_REF_NO, REFNO = @REFNO, REFCOMNO = @REFCOMNO, STATUSDOC = @STATUSDOC, SUBKEY = @SUBKEY, HDR_REF_NO = @HDR_REF_NO, MainTask = @MainTask, Retain_Charges = @Retain_Charges"
					+ " WHERE (Job_No = @originalJob_No AND Sub_Job = @originalSub_Job AND DOC_ID = @originalDOC_ID AND BRANCH = @originalBRANCH)";
			SetTaskActivityDBParameter(ref command);
			this.DBSQLAdapter.UpdateCommand = command;	

			command = new SqlCommand();
			command.CommandText = "DELETE FROM " + this.Table_Schdtl 
					+ " WHERE (Job_No = @originalJob_No AND Sub_Job = @originalSub_Job AND DOC_ID = @originalDOC_ID AND BRANCH = @originalBRANCH)";
			SetTaskActivityDBParameter(ref command);
			this.DBSQLAdapter.DeleteCommand = command;

		}
		/// <summary>
		/// Declares one parameter per SCHDTL column plus four key parameters, each bound by name to
		/// a column that SaveTableRow_TaskActivity fills.
		/// </summary>
		private void SetTaskActivityDBParameter(ref SqlCommand cmd)
		{
			cmd.Parameters.Clear();
			cmd.Connection = this.DBConnect.MSSQLConnection;
			cmd.CommandType = CommandType.Text;

			cmd.Parameters.Add(new SqlParameter("@JOB_NO", SqlDbType.NVarChar, 15, "JOB_NO"));
			cmd.Parameters.Add(new SqlParameter("@SUB_JOB", SqlDbType.NVarChar, 2, "SUB_JOB"));
			cmd.Parameters.Add(new SqlParameter("@BRANCH", SqlDbType.NVarChar, 3, "BRANCH"));
			cmd.Parameters.Add(new SqlParameter("@SCH_DATE", SqlDbType.DateTime, 10, "SCH_DATE"));
			cmd.Parameters.Add(new SqlParameter("@ACT_CODE", SqlDbType.NVarChar, 6, "ACT_CODE"));
			cmd.Parameters.Add(new SqlParameter("@DESC1", SqlDbType.NVarChar, 35, "DESC1"));
			cmd.Parameters.Add(new SqlParameter("@ACT_OPTION", SqlDbType.NVarChar, 1, "ACT_OPTION"));
			cmd.Parameters.Add(new SqlParameter("@ACT_PRIORITY", SqlDbType.NVarChar, 3, "ACT_PRIORITY"));
			cmd.Parameters.Add(new SqlParameter("@DOC_ID", SqlDbType.NVarChar, 6, "DOC_ID"));
			cmd.Parameters.Add(new SqlParameter("@DOC_DESC", SqlDbType.NVarChar, 35, "DOC_DESC"));
			cmd.Parameters.Add(new SqlParameter("@ASSIGN_TOC", SqlDbType.NVarChar, 10, "ASSIGN_TOC"));
			cmd.Parameters.Add(new SqlParameter("@ASSIGN_TO", SqlDbType.NVarChar, 35, "ASSIGN_TO"));
			cmd.Parameters.Add(new SqlParameter("@STATUS", SqlDbType.Bit, 5, "STATUS"));
			cmd.Parameters.Add(new SqlParameter("@COMPLETE_DATE", SqlDbType.DateTime, 10, "COMPLETE_DATE"));
			cmd.Parameters.Add(new SqlParameter("@COMPLETED_BYC", SqlDbType.NVarChar, 10, "COMPLETED_BYC"));
			cmd.Parameters.Add(new SqlParameter("@COMPLETED_BY", SqlDbType.NVarChar, 35, "COMPLETED_BY"));
			cmd.Parameters.Add(new SqlParameter("@BY_USER", SqlDbType.NVarChar, 10, "BY_USER"));
			cmd.Parameters.Add(new SqlParameter("@ChargeToBill", SqlDbType.NVarChar, 1, "ChargeToBill"));
			cmd.Parameters.Add(new SqlParameter("@Remark", SqlDbType.NVarChar, 70, "Remark"));
			cmd.Parameters.Add(new SqlParameter("@UpdateDate", SqlDbType.DateTime, 10, "UpdateDate"));
			cmd.Parameters.Add(new SqlParameter("@Currency", SqlDbType.NVarChar, 3, "Currency"));
			cmd.Parameters.Add(new SqlParameter("@Rate", SqlDbType.Float, 14, "Rate"));
			cmd.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Money, 14, "Amount"));
			cmd.Parameters.Add(new SqlParameter("@PurchaseCode", SqlDbType.NVarChar, 6, "PurchaseCode"));
			cmd.Parameters.Add(new SqlParameter("@Charge_Type", SqlDbType.NVarChar, 1, "Charge_Type"));
			cmd.Parameters.Add(new SqlParameter("@OC_REF_NO", SqlDbType.NVarChar, 10, "OC_REF_NO"));
			cmd.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.NVarChar, 15, "REFNO"));
			cmd.Parameters.Add(new SqlParameter("@REFCOMNO", SqlDbType.NVarChar, 10, "REFCOMNO"));
			cmd.Parameters.Add(new SqlParameter("@STATUSDOC", SqlDbType.NVarChar, 2, "STATUSDOC"));
			cmd.Parameters.Add(new SqlParameter("@SUBKEY", SqlDbType.NVarChar, 12, "SUBKEY"));
			cmd.Parameters.Add(new SqlParameter("@HDR_REF_NO", SqlDbType.NVarChar, 10, "HDR_REF_NO"));
			cmd.Parameters.Add(new SqlParameter("@MainTask", SqlDbType.NVarChar, 6, "MainTask"));
			cmd.Parameters.Add(new SqlParameter("@Retain_Charges", SqlDbType.Float, 14, "Retain_Charges"));
			cmd.Parameters.Add(new SqlParameter("@originalJob_No", SqlDbType.NVarChar, 15, "JOB_NO"));
			cmd.Parameters.Add(new SqlParameter("@originalSub_Job", SqlDbType.NVarChar, 2, "SUB_JOB"));
			cmd.Parameters.Add(new SqlParameter("@originalDOC_ID", SqlDbType.NVarChar, 6, "DOC_ID"));
			cmd.Parameters.Add(new SqlParameter("@originalBRANCH", SqlDbType.NVarChar, 3, "BRANCH"));
		}

		/// <summary>
		/// Returns a blank main-task record with empty strings and GlobalParameter.DefaultDate; it
		/// reads and changes no instance state.
		/// </summary>
		public Entity_FieldName.TaskManager_Field Init_TaskManagerField()
		{
			Entity_FieldName.TaskManager_Field MainTaskInfo = new Entity_FieldName.TaskManager_Field();

			MainTaskInfo.CodeTemplate = "";
			MainTaskInfo.Description = "";
			MainTaskInfo.Job_No = "";
			MainTaskInfo.Sub_Job = "";
			MainTaskInfo.Dateline = GlobalParameter.DefaultDate;

			return MainTaskInfo;
		}

		/// <summary>
		/// Returns a blank activity record: empty strings, false status, zero decimals and
		/// GlobalParameter.DefaultDate for every date. Like Init_TaskManagerField, it has no side
		/// effects.
		/// </summary>
		public Entity_FieldName.TaskActivity_Field Init_TaskActivityField()
		{
			Entity_FieldName.TaskActivity_Field ActivitiesInfo = new Entity_FieldName.TaskActivity_Field();

			ActivitiesInfo.Job_No = "";
			ActivitiesInfo.Sub_Job = "";
			ActivitiesInfo.Branch = "";
			ActivitiesInfo.Sch_Date = GlobalParameter.DefaultDate;
			ActivitiesInfo.Act_Code = "";
			ActivitiesInfo.Desc1 = "";
			ActivitiesInfo.Act_Option = "";
			ActivitiesInfo.Act_Priority = "";
			ActivitiesInfo.Doc_ID = "";
			ActivitiesInfo.Doc_Desc = "";
			ActivitiesInfo.Assign_ToC = "";
			ActivitiesInfo.Assign_To = "";
			ActivitiesInfo.Status = false;
			ActivitiesInfo.Complete_Date = GlobalParameter.DefaultDate;
			ActivitiesInfo.Complete_ByC = "";
			ActivitiesInfo.Complete_By = "";
			ActivitiesInfo.By_User = "";
			ActivitiesInfo.Charge_To_Bill = "";
			ActivitiesInfo.Remark = "";
			ActivitiesInfo.Update_Date = GlobalParameter.DefaultDate;
			ActivitiesInfo.Currency = "";
			ActivitiesInfo.Rate = 0.0000m;
			ActivitiesInfo.Amount = 0.00m;
			ActivitiesInfo.Purchase_Code = "";
			ActivitiesInfo.Charge_Type = "";
			ActivitiesInfo.OC_Ref_No = "";
			ActivitiesInfo.Ref_No = "";
			ActivitiesInfo.Ref_Com_No = "";
			ActivitiesInfo.Status_Doc = "";
			ActivitiesInfo.Sub_Key = "";
			ActivitiesInfo.HDR_Ref_No = "";
			ActivitiesInfo.Main_Task = "";
			ActivitiesInfo.Retain_Charge = 0.00m;

			return ActivitiesInfo;
		}
		
		/// <summary>
		/// Returns a fresh General_Field seeded from this instance's job, branch, sub-job, document
		/// and user, so its keys are filled only after UpdateTaskActivities has set those fields.
		/// Each date comes from its own DateTime.Now read, so the dates may differ by a few ticks.
		/// </summary>
		public Entity_FieldName.General_Field Init_GeneralField()
		{
			Entity_FieldName.General_Field GeneralInfo = new Entity_FieldName.General_Field();

			GeneralInfo.Job_No = this.Job_No;
			GeneralInfo.Branch = this.BranchID;
			GeneralInfo.Sub_Job = this.Sub_Job;
			GeneralInfo.SCH_Date = System.DateTime.Now;
			GeneralInfo.Act_Code = "";
			GeneralInfo.Desc1 = "";
			GeneralInfo.Act_Option = "";
			GeneralInfo.Act_Priority = "";
			GeneralInfo.Doc_ID = this.Doc_ID;
			GeneralInfo.Doc_Desc = "";
			GeneralInfo.Assign_Toc = "";
			GeneralInfo.Assign_To = "";
			// Status true, the current time and the current user as completer mean that every save
			// records the activity as completed by this user now; AssignGeneralInfo never changes
			// these.
			GeneralInfo.Status = true;
			GeneralInfo.Complete_Date = System.DateTime.Now;
			GeneralInfo.Completed_BYC = this.User_ID;
			GeneralInfo.Completed_By = "";
			GeneralInfo.By_User = this.User_ID;
			GeneralInfo.ChargeToBill = "";
			GeneralInfo.Remark = "";
			GeneralInfo.UpdateDate = System.DateTime.Now;
			GeneralInfo.Curr = "";
			GeneralInfo.Rate = 0;
			GeneralInfo.Amount = 0;
			GeneralInfo.PurchaseCode = "";
			GeneralInfo.Charge_Type = "";
			GeneralInfo.OC_Ref_No = "";
			GeneralInfo.RefNo = "";
			GeneralInfo.RefComNo = "";
			GeneralInfo.StatusDoc = "";
			GeneralInfo.SubKey = "";
			GeneralInfo.MainTask = "";
			GeneralInfo.CodeTemplate = "";
			GeneralInfo.Description = "";
			GeneralInfo.Dateline = System.DateTime.Now;

			return GeneralInfo;
		}

	}
}
