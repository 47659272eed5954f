using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace SolvoRio.Library.Other_DBComponents
{
	/// <summary>
	/// The SQL Server connection of the host program, from its config appSettings key MSSQLConnection.
	/// </summary>
	public class Other_DBMethods
	{
		public SqlConnection MSSQLConnection;

		public Other_DBMethods()
		{
			MSSQLConnection = new SqlConnection(ConfigurationSettings.AppSettings["MSSQLConnection"]);
		}

		/// <summary>
		/// Fills the table tableName of dataSet with the rows that sql selects, replacing the rows
		/// loaded before under that name; false when the query fails.
		/// </summary>
		public bool GetTableRecords(string tableName, string sql, ref DataSet dataSet)
		{
			try
			{
				if (dataSet.Tables.Contains(tableName))
					dataSet.Tables.Remove(tableName);

				SqlDataAdapter adapter = new SqlDataAdapter(sql, MSSQLConnection);
				adapter.Fill(dataSet, tableName);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
