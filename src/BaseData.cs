/*
 * Builds a SQL Server connection from database settings that AppSettings loads for a named
 * instance, then runs commands on that shared connection. OpenConnection must run first.
 * ExecuteNonQuery reads its text from CommandText, while ExecuteQuery and ExecuteReader take the
 * query text as an argument.
 */
#region NameSpaces

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using WELMERIA.Utilities;

#endregion

namespace Mailservice
{
    public class BaseData
    {
        public SqlConnection m_dbConnection;
        private SqlCommand m_dbCommand;
        public SqlDataAdapter m_daAdapt;
        public DataTable dtFill;
        public SqlDataReader dtReader;

        public AppSettings AppSettings;
        public BaseData()
        {
            AppSettings = AppSettings.CreateInstance();
        }

        public string CommandText { get; set; }

        public void OpenConnection(string Instance)
        {
            try
            {
                // Get database data
                AppSettings.GetDbdetails(Instance);
                // Uses SQL login credentials from the AppSettings fields that GetDbdetails has
                // just filled for this instance.
                m_dbConnection = new SqlConnection("user id=" + AppSettings.m_strDb_Username + ";" +
                                             "password=" + AppSettings.m_strDb_Password + ";" +
                                             "initial catalog="+AppSettings.m_strDb_Name+ "; " +
                                             "data source=" + AppSettings.m_strDb_Servername + " ");
                m_dbConnection.Open();

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers must check m_dbConnection
                // themselves.
                Logger.TraceLog("Error in OpenConnection", "");
                Logger.ErrorLog(ex);
            }
        }

        public void ExecuteNonQuery()
        {
            m_dbCommand = new SqlCommand();
            m_dbCommand.CommandText = CommandText;
            m_dbCommand.Connection = m_dbConnection;
            try
            {
                m_dbCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.ErrorLog(ex);
                // Unlike OpenConnection, this rethrows after logging, so the caller sees the
                // failure.
                throw;
            }
        }

        public DataTable ExecuteQuery(string Query)
        {
            dtFill = new DataTable();
            m_dbCommand = new SqlCommand(Query, m_dbConnection);
            m_daAdapt = new SqlDataAdapter(m_dbCommand);
            // Fill opens the connection itself if it is closed and restores that state afterwards.
            m_daAdapt.Fill(dtFill);
            m_dbCommand.Dispose();
            m_daAdapt.Dispose();

            return dtFill;
        }

        public SqlDataReader ExecuteReader(string Query)
        {
            m_dbCommand = new SqlCommand(Query, m_dbConnection);
            // The connection must already be open. The caller owns the returned reader and must
            // close it before this connection runs another command.
            dtReader = m_dbCommand.ExecuteReader();
            m_dbCommand.Dispose();
            // m_daAdapt is null until ExecuteQuery has run once.
            if (m_daAdapt != null)
                m_daAdapt.Dispose();
            return dtReader;
        }
    }

    /// <summary>
    /// Values start at 1, so a default of 0 matches no member.
    /// </summary>
    public enum MailSendBy
    {
        SMTP = 1,
        WEBAPI = 2
    }

    public enum MailSendService
    {
        SENDGRID = 1,
        AWS = 2,
        CUSTOME = 3
    }

}
