/*
 * Tracks each mail's progress in tblMail by formatting SQL and running it through the base class's
 * CommandText, ExecuteNonQuery and ExecuteQuery. The WHERE clauses form a cycle: GetAllActiveMails
 * lists rows with MAIL_STATUS 0 and MAIL_TEMP_PROCESS 0, and SetTempProcess claims one by setting
 * the flag. GetCurrentActiveMailId re-reads a row only while it is claimed, and UpdateCompleteFlag
 * or UpdateFailureFlag clear the flag, set the status and add one retry. Each write method passes
 * errors to Logger.ErrorLog, while the query methods let them propagate.
 */
using System;
using System.Data;
using WELMERIA.Utilities;

namespace Mailservice
{
    public class MailProcess:BaseData
    {
        public MailProcess()
        {
        }

        /// <summary>
        /// Sets status 1 and still adds one retry, so a mail sent on its first attempt ends with
        /// MAIL_NO_OF_RETRY 1. If this update throws, UpdateFailureFlag runs and puts the row back
        /// to status 0.
        /// </summary>
        public void UpdateCompleteFlag(long p_intMid)
        {
            try
            {
                string sql = string.Format("UPDATE tblMail SET MAIL_TEMP_PROCESS=0,MAIL_STATUS=1,MAIL_NO_OF_RETRY =isnull(MAIL_NO_OF_RETRY ,0)+1 , LastProcessedDate =getdate() where MAIL_ID ={0}",p_intMid);
                CommandText = sql;
                this.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                UpdateFailureFlag(p_intMid);
                Logger.ErrorLog(e.Message, "MailProcess.Cs(UpdateCompleteFlag) " + " - " + m_dbConnection.DataSource + " MailId : " + p_intMid);
            }
        }

        /// <summary>
        /// Releases the claim and leaves the mail pending; isnull treats a NULL count as 0, so a
        /// NULL count becomes 1.
        /// </summary>
        public void UpdateFailureFlag(long p_intMid)
        {
            try
            {
                string sql = string.Format("UPDATE tblMail SET MAIL_STATUS=0,MAIL_TEMP_PROCESS=0,MAIL_NO_OF_RETRY =(isnull(MAIL_NO_OF_RETRY ,0)+1), LastProcessedDate =getdate() WHERE MAIL_ID={0}",p_intMid);
                CommandText =sql;
                this.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "MailProcess.Cs(UpdateFailureFlag) " + " - " + m_dbConnection.DataSource + " MailId : " + p_intMid);
            }
        }

        /// <summary>
        /// The MAIL_STATUS=0 AND MAIL_TEMP_PROCESS=0 conditions mean a row that is already claimed
        /// or finished is not changed, so repeating the call for the same id has no further effect.
        /// </summary>
        public void SetTempProcess(long p_intMid)
        {
            try
            {
     
                string sql = string.Format("UPDATE tblMail SET MAIL_TEMP_PROCESS=1, LastProcessedDate =getdate() " +                            
                            "WHERE  MAIL_ID ={0} AND MAIL_STATUS=0 AND MAIL_TEMP_PROCESS=0",p_intMid);
                                                
                CommandText = sql;
                this.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "MailProcess.Cs(SetTempProcess) " + " - " + m_dbConnection.DataSource + " MailId : " + p_intMid);
            }
        }

        public void DeleteSingleMailRecord(long p_intMid)
        {
            try
            {
                string sql = string.Format("DELETE FROM tblMail WHERE Mail_id={0}",p_intMid);
                CommandText =sql;
                this.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "MailProcess.Cs(DeleteSingleMailRecord) " + " - " + m_dbConnection.DataSource + " MailId : " + p_intMid);
            }
        }

        /// <summary>
        /// p_filterCond is placed before " and MAIL_STATUS&lt;&gt;1", so it has to be a full WHERE
        /// clause. For example, "WHERE MAIL_NO_OF_RETRY &gt; 3" deletes those rows except the ones
        /// with status 1.
        /// </summary>
        public void DeleteFilteredRecord(string p_filterCond)
        {
            try
            {
                string sql = string.Format("delete from tblMail {0} and MAIL_STATUS<>1 ", p_filterCond);
                CommandText = sql;
                this.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "MailProcess.Cs(DeleteFilteredRecord) " + " - " + m_dbConnection.DataSource + " - " + p_filterCond);
            }
        }

        public void UpdateMailContents(long p_intMid,short p_mailStatus)
        {
            try
            {
                string sql = string.Format("UPDATE tblMail SET Mail_status={0}, LastProcessedDate =getdate() WHERE Mail_id={1} ", p_mailStatus, p_intMid);
                CommandText =sql;
                this.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "MailProcess.Cs(UpdateMailContents) " + " - " + m_dbConnection.DataSource + " -  MailId : " + p_intMid);
                
            }

        }

        /// <summary>
        /// Example with a maximum of "5": a row with 5 or more retries and a status other than 3
        /// gets status 2. Rows with a single retry are not changed, because of
        /// MAIL_NO_OF_RETRY&gt;1.
        /// </summary>
        public void SetMailSatusAbandoned()
        {
            try
            {
                string sql = string.Format("update tblMail set MAIL_STATUS=2, LastProcessedDate =getdate() where isnull(MAIL_NO_OF_RETRY ,0)>= {0} and  MAIL_NO_OF_RETRY>1 and MAIL_STATUS<>3", AppSettings.m_intMax_Retry_Count);
                CommandText =sql;
                this.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "MailProcess.Cs(SetMailSatusAbandoned) " + " - " + m_dbConnection.DataSource);
            }
        }

        public void SetMailSatusToBeSend(long p_intMid)
        {
            try
            {
                // A NULL retry count fails the <=4 comparison, so such rows are left unchanged;
                // the claim flag is not touched.
                string sql = string.Format("update tblMail set MAIL_STATUS=0 , LastProcessedDate=getdate() WHERE MAIL_NO_OF_RETRY<=4  and Mail_id={0}",p_intMid);
                CommandText = sql;
                this.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "MailProcess.Cs(SetMailSatusAbandoned) " + " - " + m_dbConnection.DataSource);
            }
        }

        public void UpdateMailAttachmentFilePath(long p_intMid, string attachmentFilePath)
        {
            try
            {
                // Doubling quotes keeps the path inside the SQL literal, so "it's.pdf" becomes
                // "it''s.pdf". A null path formats as an empty string and is stored as ''.
                string escapedPath = attachmentFilePath == null ? null : attachmentFilePath.Replace("'", "''");
                string sql = string.Format("UPDATE tblMail SET AttachmentFiles='{0}' WHERE Mail_id={1} ", escapedPath, p_intMid);
                CommandText = sql;
                this.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "MailProcess.Cs(UpdateMailAttachmentFilePath) " + " - " + m_dbConnection.DataSource + " -  MailId : " + p_intMid);
            }

        }

        /// <summary>
        /// Settings that are still null default to "5" and are written back into the shared
        /// AppSettings object. A row qualifies when it is pending, unclaimed and under the retry
        /// limit, and it also has to have never been retried, never been processed, or been last
        /// processed at least the interval in seconds ago. For example, with "300" a row last
        /// processed at 10:00 qualifies again at 10:05. Oldest mails come first, with MAIL_ID
        /// breaking ties.
        /// </summary>
        public DataTable GetAllActiveMails()
        {
            if (AppSettings.m_strGlobe_RETRY_INETERVAL == null)
            {
                AppSettings.m_strGlobe_RETRY_INETERVAL = "5";
            }

            if (AppSettings.m_intMax_Retry_Count == null)
            {
                AppSettings.m_intMax_Retry_Count = "5";
            }

            string sql = string.Format("SELECT * FROM tblMail WHERE MAIL_STATUS=0 AND MAIL_TEMP_PROCESS=0 And isnull(MAIL_NO_OF_RETRY ,0)< {0} " +
                                        " And (  isnull(MAIL_NO_OF_RETRY ,0) = 0 Or DATEADD(ss,{1},LastProcessedDate) <= getdate() or LastProcessedDate Is Null ) ORDER BY MAIL_CREATED_DATE ,MAIL_ID", AppSettings.m_intMax_Retry_Count, AppSettings.m_strGlobe_RETRY_INETERVAL);
          
            
            return ExecuteQuery(sql);

        }

        /// <summary>
        /// Returns an empty table unless the mail is still pending and currently claimed.
        /// </summary>
        public DataTable GetCurrentActiveMailId(long p_intMailid)
        {
            string sql = string.Format("SELECT * FROM tblMail "+
										"WHERE MAIL_STATUS=0 AND MAIL_TEMP_PROCESS=1 "+
										"AND MAIL_ID ={0} ORDER BY mail_id" , p_intMailid);

            return ExecuteQuery(sql);
        }

        /// <summary>
        /// The condition goes before ORDER BY, so it must be empty or a full WHERE clause; newest
        /// mails come first.
        /// </summary>
        public DataTable FilterMaildetails(string p_filterCond)
        {
            string sql = string.Format("SELECT * FROM tblMail {0} ORDER BY MAIL_CREATED_DATE desc,MAIL_ID DESC", p_filterCond);
           
            return ExecuteQuery(sql);
        }

        public DataTable GetInstanceServerDetails()
        {
            return this.AppSettings.Db_Dsread.Tables[this.AppSettings.INSTANCE];
        }

        /// <summary>
        /// Creates the table only when OBJECT_ID finds none, and leaves an existing table as it is.
        /// The column defaults make a newly inserted row match GetAllActiveMails right away.
        /// </summary>
        public void CreateMailTable()
        {
            try
            {
                string sql = "IF OBJECT_ID('tblMail') IS NULL CREATE TABLE tblMail (MAIL_ID BIGINT IDENTITY(1,1) PRIMARY KEY, " +
                             "MAIL_STATUS SMALLINT NOT NULL DEFAULT 0, MAIL_TEMP_PROCESS BIT NOT NULL DEFAULT 0, MAIL_NO_OF_RETRY INT NULL DEFAULT 0, " +
                             "MAIL_CREATED_DATE DATETIME NOT NULL DEFAULT getdate(), LastProcessedDate DATETIME NULL, AttachmentFiles NVARCHAR(2000) NULL)";
                CommandText = sql;
                this.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "MailProcess.Cs(CreateMailTable) " + " - " + m_dbConnection.DataSource);
            }
        }

    }
}
