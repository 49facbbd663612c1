using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace QuickSMS.BusinessAccess.BeanHelper
{
    /// <summary>
    /// Runs SQL through the ADO.NET provider registered under a provider name (System.Data.SqlClient,
    /// MySql.Data.MySqlClient). A failure gives null, or -1 rows, and its message in the ref string.
    /// </summary>
    public static class DBHelper
    {
        #region Properties

        /// <summary>The QuickSMS database that the overloads without a connection use.</summary>
        public static string ConnectionString { get; set; }

        /// <summary>The provider name of <see cref="ConnectionString"/>.</summary>
        public static string ProviderName { get; set; }

        #endregion

        #region Fill

        public static DataTable FillTable(string sQry)
        {
            return FillTable(ProviderName, ConnectionString, sQry);
        }

        public static DataTable FillTable(string sProvider, string sConnection, string sQry)
        {
            string sError = string.Empty;
            return FillTable(sProvider, sConnection, sQry, ref sError);
        }

        public static DataTable FillTable(string sProvider, string sConnection, string sQry, ref string sError)
        {
            DataSet dsData = FillDataset(sProvider, sConnection, sQry, ref sError);
            return dsData != null && dsData.Tables.Count > 0 ? dsData.Tables[0] : null;
        }

        public static DataSet FillDataset(string sProvider, string sConnection, string sQry, ref string sError)
        {
            try
            {
                DbProviderFactory dbFactory = DbProviderFactories.GetFactory(sProvider);
                using (DbCommand dbCommand = CreateCommand(dbFactory, sConnection, sQry))
                using (dbCommand.Connection)
                using (DbDataAdapter dbAdapter = dbFactory.CreateDataAdapter())
                {
                    dbAdapter.SelectCommand = dbCommand;
                    DataSet dsData = new DataSet();
                    dbAdapter.Fill(dsData);
                    return dsData;
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return null;
            }
        }

        #endregion

        #region Execute

        public static int ExecuteNonQuery(string sQry)
        {
            return ExecuteNonQuery(sQry, ConnectionString, ProviderName);
        }

        public static int ExecuteNonQuery(string sQry, string sConnection, string sProvider)
        {
            return ExecuteNonQuery(sQry, sConnection, sProvider, null);
        }

        /// <summary>
        /// Runs a command whose values are passed as parameters: each key of dicParameters is a
        /// parameter name as it stands in the SQL (@Name). Gives the rows affected, -1 on failure.
        /// </summary>
        public static int ExecuteNonQuery(string sQry, string sConnection, string sProvider, IDictionary<string, object> dicParameters)
        {
            try
            {
                using (DbCommand dbCommand = CreateCommand(DbProviderFactories.GetFactory(sProvider), sConnection, sQry))
                using (dbCommand.Connection)
                {
                    if (dicParameters != null)
                    {
                        foreach (KeyValuePair<string, object> kvParameter in dicParameters)
                        {
                            DbParameter dbParameter = dbCommand.CreateParameter();
                            dbParameter.ParameterName = kvParameter.Key;
                            dbParameter.Value = kvParameter.Value ?? DBNull.Value;
                            dbCommand.Parameters.Add(dbParameter);
                        }
                    }
                    dbCommand.Connection.Open();
                    return dbCommand.ExecuteNonQuery();
                }
            }
            catch
            {
                return -1;
            }
        }

        #endregion

        /// <summary>A command on a new, closed connection of the provider, with no time limit.</summary>
        static DbCommand CreateCommand(DbProviderFactory dbFactory, string sConnection, string sQry)
        {
            DbConnection dbConnection = dbFactory.CreateConnection();
            dbConnection.ConnectionString = sConnection;
            DbCommand dbCommand = dbFactory.CreateCommand();
            dbCommand.Connection = dbConnection;
            dbCommand.CommandText = sQry;
            dbCommand.CommandTimeout = 0;
            return dbCommand;
        }
    }
}
