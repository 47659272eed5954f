/*
 * Declares three field-only value types for task records, nested in a class with no state or logic
 * of its own. Code elsewhere fills their fields directly. Because they are structs, assigning one
 * copies every field, so changing a copy leaves the original unchanged.
 */
using System;
using System.Data.OleDb;
using SolvoRio.Library_Resources;
using SolvoRio.Library.Other_DBComponents;
using System.Windows.Forms;

namespace SolvoRio.Common.TaskUpdate
{
	public class Entity_FieldName
    {
        /// <summary>
        /// The class holds no instance data, so this constructor is not needed to use the nested
        /// types, which are named as Entity_FieldName.General_Field and so on.
        /// </summary>
        public Entity_FieldName()
        { }

        /// <summary>
        /// When created with default or new(), its strings start as null, its DateTime fields as
        /// DateTime.MinValue and Status as false.
        /// </summary>
        public struct General_Field
        { 
            public string Job_No;
            public string Branch;
            public string Sub_Job;
            public DateTime SCH_Date;
            public string Act_Code;
            public string Desc1;
            public string Act_Option;
            public string Act_Priority;
            public string Doc_ID;
            public string Doc_Desc;
            public string Assign_Toc;
            public string Assign_To;
            public bool Status;
            public DateTime Complete_Date;
            public string Completed_BYC;
            public string Completed_By;
            public string By_User;
            public string ChargeToBill;
            public string Remark;
            public DateTime UpdateDate;
            public string Curr;
            /// <summary>
            /// Rate and Amount are double here but decimal in TaskActivity_Field, so copying
            /// between them needs an explicit cast, and double to decimal throws OverflowException
            /// for NaN or very large values.
            /// </summary>
            public double Rate;
            public double Amount;
            public string PurchaseCode;
            public string Charge_Type;
            public string OC_Ref_No;
            public string RefNo;
            public string RefComNo;
            public string StatusDoc; 
            public string SubKey;
            public string MainTask;
            public string CodeTemplate;
            public string Description;
            public DateTime Dateline;  
        } 

        /// <summary>
        /// Names differ from General_Field (Currency for Curr, Update_Date for UpdateDate), and it
        /// adds HDR_Ref_No and Retain_Charge, so values must be mapped field by field.
        /// </summary>
        public struct TaskActivity_Field
        {
            public string Job_No;
            public string Sub_Job;
            public string Branch;
            public DateTime Sch_Date;
            public string Act_Code;
            public string Desc1;
            public string Act_Option;
            public string Act_Priority;
            public string Doc_ID;
            public string Doc_Desc;
            public string Assign_ToC;
            public string Assign_To;
            public bool Status;
            public DateTime Complete_Date;
            public string Complete_ByC;
            public string Complete_By;
            public string By_User;
            public string Charge_To_Bill;
            public string Remark;
            public DateTime Update_Date;
            public string Currency;
            public decimal Rate;
            public decimal Amount;
            public string Purchase_Code;
            public string Charge_Type;
            public string OC_Ref_No;
            public string Ref_No;
            public string Ref_Com_No;
            public string Status_Doc; 
            public string Sub_Key;
            public string HDR_Ref_No;
            public string Main_Task;
            public decimal Retain_Charge;
        };

        /// <summary>
        /// Its five fields match General_Field's last five in name and type, so they can be copied
        /// across one to one.
        /// </summary>
        public struct TaskManager_Field
        {
            public string CodeTemplate;
            public string Description;
            public string Job_No;
            public string Sub_Job;
            public DateTime Dateline; 
        }
	}
}
