/*
 * Loads mail-service settings from Mailsetup.xml in the application's startup directory into one
 * DataSet. It copies the first GLOBAL_SETTINGS row into public fields and turns the
 * DYNAMIC_NOTIFICATION_FUNCTIONS rows into DynamicAssemblyInfo entries. The parsed DataSet stays
 * in Db_Dsread, and the lookup methods later select INSTANCE rows by their name column to build
 * per-instance database, push, SMTP and SMS settings. Each lookup repoints the shared dtread
 * field, and when no row matches it leaves fields or results at their defaults or earlier values.
 * CreateInstance hands out one lazily built object, and constructor errors go to Logger.ErrorLog
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using WELMERIA.Utilities;

namespace Mailservice
{
    /// <summary>
    /// Settings are plain public fields, so any holder of the instance can read or overwrite them.
    /// Numeric values such as the retry count and the intervals stay as the strings read from the
    /// XML.
    /// </summary>
    public class AppSettings
    {
        public string m_strSmtp_ServerName = null;
        public string m_strSmtp_UserName = null;
        public string m_strSmtp_Password = null;
        public string m_strMaxLogFileSize = null;
        /// <summary>
        /// Holds the raw text of MAX_RETRY_COUNT, and MailProcess formats it straight into SQL, so
        /// it has to be a plain integer such as "5".
        /// </summary>
        public string m_intMax_Retry_Count = null;
        public string m_strGlobe_Copy_To_Email = null;
        public string m_strGlobe_Blind_Copy_To_Email = null;
        public string m_strGlobe_Test_EmailId = null;
        /// <summary>
        /// Wait before a retry, as text: MailProcess uses it as seconds in a DATEADD(ss, ...)
        /// check. It is set to "0" when the RETRY_INETERVAL column is absent.
        /// </summary>
        public string m_strGlobe_RETRY_INETERVAL = null;
        public string m_intInterval_Between_Sending_Mails=null;

        public string m_strDb_Servername=null;
        public string m_strDb_Name=null;
        public string m_strDb_Username=null;
        public string m_strDb_Password=null;

        /// <summary>
        /// Falls back to 25 when PORT_NUMBER is not a number or is 0.
        /// </summary>
        public int PORT_NUMBER;
        public bool SSL_ENABLED;
        public bool EMAIL_SEND_TO_NOTIFICATION_FUNCTION;
        /// <summary>
        /// Filled only when the global row has an EMAIL_SEND_TO_NOTIFICATION_FUNCTION column and
        /// the file has a non-empty CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS table; otherwise it
        /// stays null.
        /// </summary>
        public DynamicAssemblyInfo CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS;
        /// <summary>
        /// Created before the file is read, so it is never null even when loading fails.
        /// </summary>
        public List<DynamicAssemblyInfo> DYNAMIC_NOTIFICATION_FUNCTIONS;

        public string m_strSmtp_ServerName_Internal = null;
        public string m_strSmtp_UserName_Internal = null;
        public string m_strSmtp_Password_Internal = null;
        /// <summary>
        /// Stays 0 until the constructor applies the same 25 fallback as PORT_NUMBER.
        /// </summary>
        public int PORT_NUMBER_INTERNAL = 0;
        public bool SSL_ENABLED_INTERNAL;
        public string m_strInternalServer = null;

        public string push_CertificateName = null;
        public string push_Password = null;

        /// <summary>
        /// Set only by GetDbdetails, and only when the INSTANCE table has an ATTACH_ARCHIEVE_PATH
        /// column.
        /// </summary>
        public string m_strAttachArchievePath;

        public String m_strMail_Send_Method = null;
        public string m_strWeb_API_Key = null;

        public string m_strSans_Server_Code = null;

        public string m_strMail_Send_Service;
        public string m_strAWS_Access_Key;
        public string m_strAWS_Secret_Key;
        public string m_strAWS_Config_Set_Name;

        /// <summary>
        /// Object cached by CreateInstance. Calling new AppSettings() directly reads the file again
        /// and does not touch this field.
        /// </summary>
        private static AppSettings _Instance;

        /// <summary>
        /// Table names inside Mailsetup.xml: GLOBAL_SETTINGS is read in the constructor, and
        /// INSTANCE is read by each per-instance lookup.
        /// </summary>
        public string GLOBAL_SETTINGS = "GLOBAL_SETTINGS";
        public string INSTANCE = "INSTANCE";
        /// <summary>
        /// Working table shared by all methods. The constructor leaves it on the global table, and
        /// each lookup method repoints it at the INSTANCE table.
        /// </summary>
        public DataTable dtread = new DataTable();
  
        /// <summary>
        /// The whole parsed Mailsetup.xml, kept so that later lookups and
        /// MailProcess.GetInstanceServerDetails can reach its tables without reading the file
        /// again.
        /// </summary>
        public DataSet Db_Dsread = new DataSet();

        /// <summary>
        /// Fills the fields in source order. The first failing step throws: a missing file, a
        /// missing required column, a DBNull value cast to string, or a bad time value. The catch
        /// passes only the message on, and every field after that step keeps its initializer, so
        /// the object can end up partly filled.
        /// </summary>
        public AppSettings()
        {
            try
            {
                // Created first so the list exists even if ReadXml throws on the next line.
                DYNAMIC_NOTIFICATION_FUNCTIONS = new List<DynamicAssemblyInfo>();
                // ReadXml infers tables from the XML elements and turns nested elements into child
                // tables linked by relations; the parameter loops below depend on those relations.
                Db_Dsread.ReadXml(Application.StartupPath + "\\Mailsetup.xml");

                // Only Rows[0] of this table is ever read, so extra rows are ignored. If the table
                // is absent, dtread becomes null and the next line throws.
                dtread = Db_Dsread.Tables[GLOBAL_SETTINGS];


                // These columns are required: there is no Contains check, so a missing column
                // throws and stops the load here.
                m_strSmtp_ServerName = (string)dtread.Rows[0]["SMTP_SERVERNAME"];
                m_strSmtp_UserName = (string)dtread.Rows[0]["SMTP_USERNAME"];
                m_strSmtp_Password = (string)dtread.Rows[0]["SMTP_PASSWORD"];

                m_strGlobe_Copy_To_Email = (string)dtread.Rows[0]["GLOBAL_COPY_TO_EMAIL"];
                m_strGlobe_Blind_Copy_To_Email = (string)dtread.Rows[0]["GLOBAL_BLIND_COPY_TO_EMAIL"];

                m_strSmtp_ServerName_Internal = (string)dtread.Rows[0]["SMTP_SERVERNAME_INTERNAL"];
                m_strSmtp_UserName_Internal = (string)dtread.Rows[0]["SMTP_USERNAME_INTERNAL"];
                m_strSmtp_Password_Internal = (string)dtread.Rows[0]["SMTP_PASSWORD_INTERNAL"];

                m_strInternalServer = (string)dtread.Rows[0]["INTERNAL_SERVER"];

                // Optional columns default to String.Empty rather than null when they are absent.
                if (dtread.Columns.Contains("MAIL_SEND_METHOD")  )
                    m_strMail_Send_Method = (string)dtread.Rows[0]["MAIL_SEND_METHOD"];
                else
                    m_strMail_Send_Method = String.Empty;

                if (dtread.Columns.Contains("MAIL_SEND_SERVICE"))
                    m_strMail_Send_Service = (string)dtread.Rows[0]["MAIL_SEND_SERVICE"];
                else
                    m_strMail_Send_Service = String.Empty;

                if (dtread.Columns.Contains("AWS_ACCESS_KEY"))
                    m_strAWS_Access_Key = (string)dtread.Rows[0]["AWS_ACCESS_KEY"];
                else
                    m_strAWS_Access_Key = String.Empty;

                if (dtread.Columns.Contains("AWS_SECRET_KEY"))
                    m_strAWS_Secret_Key = (string)dtread.Rows[0]["AWS_SECRET_KEY"];
                else
                    m_strAWS_Secret_Key = String.Empty;

                if (dtread.Columns.Contains("AWS_CONFIG_SET_NAME"))
                    m_strAWS_Config_Set_Name = (string)dtread.Rows[0]["AWS_CONFIG_SET_NAME"];
                else
                    m_strAWS_Config_Set_Name = String.Empty;

                if (dtread.Columns.Contains("WEB_API_KEY"))
                    m_strWeb_API_Key = (string)dtread.Rows[0]["WEB_API_KEY"];
                else
                    m_strWeb_API_Key = String.Empty;

                if (dtread.Columns.Contains("SANS_SERVER_CODE"))
                    m_strSans_Server_Code = (string)dtread.Rows[0]["SANS_SERVER_CODE"];
                else
                    m_strSans_Server_Code = String.Empty;


                if (dtread.Columns.Contains("TEST_MAIL_ID"))
                    m_strGlobe_Test_EmailId = (string)dtread.Rows[0]["TEST_MAIL_ID"];
                else
                    m_strGlobe_Test_EmailId = String.Empty;

                // Also required; both values stay strings and are not parsed here.
                m_intMax_Retry_Count = (string)dtread.Rows[0]["MAX_RETRY_COUNT"];
                m_intInterval_Between_Sending_Mails = (string)dtread.Rows[0]["INTERVAL_BETWEEN_SENDING_MAILS"];

                int pn;
                // Example: "587" gives 587, while "abc", an empty string or "0" all give the
                // default 25.
                if (dtread.Rows[0]["PORT_NUMBER"] == null || !int.TryParse((string)dtread.Rows[0]["PORT_NUMBER"], out pn) || pn == 0)
                {
                    PORT_NUMBER = 25;
                }
                else
                {
                    PORT_NUMBER = pn;
                }

                // The comparison ignores case: "true" or "True" turns SSL on, and anything else,
                // including an empty value, leaves it off.
                if (dtread.Rows[0]["SSL_ENABLED"].ToString().ToUpper() == "TRUE")
                {
                    SSL_ENABLED = true;
                }
                else
                {
                    SSL_ENABLED = false;
                }
                int pnInternal;
                if (dtread.Rows[0]["PORT_NUMBER_INTERNAL"] == null || !int.TryParse((string)dtread.Rows[0]["PORT_NUMBER_INTERNAL"], out pnInternal) || pnInternal == 0)
                {
                    PORT_NUMBER_INTERNAL = 25;
                }
                else
                {
                    PORT_NUMBER_INTERNAL = pnInternal;
                }

                if (dtread.Rows[0]["SSL_ENABLED_INTERNAL"].ToString().ToUpper() == "TRUE")
                {
                    SSL_ENABLED_INTERNAL = true;
                }
                else
                {
                    SSL_ENABLED_INTERNAL = false;
                }
                if (dtread.Columns.Contains("RETRY_INETERVAL"))
                {
                    m_strGlobe_RETRY_INETERVAL = (string)dtread.Rows[0]["RETRY_INETERVAL"];
                }
                else
                {
                    m_strGlobe_RETRY_INETERVAL = "0";
                }

                // Custom function settings are read only inside this block, so a file without the
                // flag column skips them even if their table exists.
                if (dtread.Columns.Contains("EMAIL_SEND_TO_NOTIFICATION_FUNCTION"))
                {
                    if (dtread.Rows[0]["EMAIL_SEND_TO_NOTIFICATION_FUNCTION"].ToString().ToUpper() == "TRUE")
                    {
                        EMAIL_SEND_TO_NOTIFICATION_FUNCTION = true;
                    }
                    else
                    {
                        EMAIL_SEND_TO_NOTIFICATION_FUNCTION = false;
                    }

                    if (Db_Dsread.Tables.Contains("CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS"))
                    {
                        DataTable dtCustom = Db_Dsread.Tables["CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS"];
                        if (dtCustom != null && dtCustom.Rows.Count > 0)
                        {
                            CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS = new DynamicAssemblyInfo();
                            CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS.DLL_NAME = (string)dtCustom.Rows[0]["DLL_NAME"];
                            CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS.CLASS_NAME = (string)dtCustom.Rows[0]["CLASS_NAME"];
                            CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS.FUNCTION_NAME = (string)dtCustom.Rows[0]["FUNCTION_NAME"];

                            // Each row of the first child relation, built by ReadXml from nested
                            // elements, adds its first column as one parameter string, in row
                            // order.
                            if (dtCustom.ChildRelations.Count > 0)
                            {
                                foreach (DataRow row in dtCustom.Rows[0].GetChildRows(dtCustom.ChildRelations[0].RelationName))
                                {
                                    CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS.PARAMETERS.Add(row[0].ToString());
                                }
                            }
                        }
                    }
                }
                
                // Read whether or not the notification flag above is present.
                if (Db_Dsread.Tables.Contains("DYNAMIC_NOTIFICATION_FUNCTIONS"))
                {
                    ReadDynamicNotificationFunctions(Db_Dsread);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message, "AppSettings.cs(AppSettings)");
            }
        }

        /// <summary>
        /// Doubles single quotes so a name can sit inside a quoted DataTable.Select literal:
        /// "O'Neil" becomes "O''Neil". A null name returns null, and concatenation turns that into
        /// the empty literal ''.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds one DynamicAssemblyInfo per row and appends it. DLL_NAME, CLASS_NAME,
        /// FUNCTION_NAME, TIME_INTERVAL and START_TIME are required string columns. A parse failure
        /// throws to the constructor's catch, and rows added before it stay in the list.
        /// </summary>
        private void ReadDynamicNotificationFunctions(DataSet ds)
        {
            DataTable dtDyna = ds.Tables["DYNAMIC_NOTIFICATION_FUNCTIONS"];
            foreach (DataRow row in dtDyna.Rows)
            {
                DynamicAssemblyInfo dynaAssembly = new DynamicAssemblyInfo();
                dynaAssembly.DLL_NAME = (string)row["DLL_NAME"];
                dynaAssembly.CLASS_NAME = (string)row["CLASS_NAME"];
                dynaAssembly.FUNCTION_NAME = (string)row["FUNCTION_NAME"];
                String time_inter = (string)row["TIME_INTERVAL"];
                if (!string.IsNullOrEmpty(time_inter))
                {
                    // "hh:mm" becomes minutes: "01:30" gives 1*60+30 = 90. Parts after the second
                    // are ignored, and a value without a colon leaves INTERVAL_MINTUES at 0.
                    string[] tm = time_inter.Split(':');
                    if (tm.Length >= 2)
                    {
                        int hours = Convert.ToInt32(tm[0]);
                        int minutes = Convert.ToInt32(tm[1]);
                        dynaAssembly.INTERVAL_MINTUES = hours * 60 + minutes;
                    }
                }
                time_inter = (string)row["START_TIME"];
                if (!string.IsNullOrEmpty(time_inter))
                {
                    string[] tm = time_inter.Split(':');
                    if (tm.Length >= 2)
                    {
                        int hours = Convert.ToInt32(tm[0]);
                        int minutes = Convert.ToInt32(tm[1]);
                        // The time is pinned to the day the settings are loaded, so "08:15"
                        // becomes that date at 08:15:00. Hours above 23 or minutes above 59 make
                        // the DateTime constructor throw.
                        dynaAssembly.START_TIME = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day, hours, minutes, 0);
                    }
                }

                // Parameters come only from the first child relation, which holds each row's
                // nested elements.
                if (dtDyna.ChildRelations.Count > 0)
                {
                    foreach (DataRow childrow in row.GetChildRows(dtDyna.ChildRelations[0].RelationName))
                    {
                        dynaAssembly.PARAMETERS.Add(childrow[0].ToString());
                    }
                }

                DYNAMIC_NOTIFICATION_FUNCTIONS.Add(dynaAssembly);
            }
        }
        /// <summary>
        /// Copies database values from the INSTANCE row whose name matches. With several matches
        /// the last one wins, and with none the fields keep their previous values. Errors are
        /// logged with a connection-string hint and not rethrown.
        /// </summary>
        public void GetDbdetails(string Instance)
        {
            try
            {
                // Repoints the shared table, so after this call dtread no longer refers to
                // GLOBAL_SETTINGS.
                dtread = Db_Dsread.Tables[INSTANCE];

                DataRow[] dr = dtread.Select("name = '" + EscapeFilterValue(Instance) + "'");
                for (int i = 0; i < dr.Length; i++)
                {
                    // ToString turns a DBNull cell into an empty string, so blank cells do not
                    // throw here, unlike the casts in the constructor.
                    m_strDb_Servername = dr[i]["DB_SERVERNAME"].ToString();
                    m_strDb_Name = dr[i]["DB_NAME"].ToString();
                    m_strDb_Username = dr[i]["DB_USERNAME"].ToString();
                    m_strDb_Password = dr[i]["DB_PASSWORD"].ToString();

                    if (dtread.Columns.Contains("ATTACH_ARCHIEVE_PATH"))
                        m_strAttachArchievePath = dr[i]["ATTACH_ARCHIEVE_PATH"].ToString();

                }

            }
            catch (Exception e)
            {
                Logger.TraceLog("Please Check The Connection String", "AppSettings(GetDbdetails)");
                Logger.ErrorLog(e);
            }
        }

        /// <summary>
        /// Returns the push password and sends the certificate name back through the ref argument.
        /// The values live in fields, so when no row matches the call returns whatever an earlier
        /// call found (null at first). On error it returns "" and leaves CertificateName unchanged.
        /// </summary>
        public string GetPushNotificationDetails(string Instance, ref string CertificateName)
        {
            try
            {
                Logger.TraceLog("GetPushNotificationDetails Instance :" + Instance, "");

                dtread = Db_Dsread.Tables[INSTANCE];

                DataRow[] dr = dtread.Select("name = '" + EscapeFilterValue(Instance) + "'");
                for (int i = 0; i < dr.Length; i++)
                {
                    // Sits inside the loop, so it is written once per matching row.
                    Logger.TraceLog("GetPushNotificationDetails Data Table Count : " + Convert.ToString(dr.Length), "");
                    push_CertificateName = dr[i]["PUSH_CertificateName"].ToString();
                    push_Password = dr[i]["PUSH_Password"].ToString();
                }
                CertificateName = push_CertificateName;
                return push_Password;
            }
            catch (Exception e)
            {
                Logger.TraceLog("Please Check The GetPushNotificationDetails Configuration  ", "");
                Logger.ErrorLog(e);
                return "";
            }
        }

        /// <summary>
        /// Builds the shared object on the first call and returns that same object afterwards. An
        /// object whose constructor failed part way is still stored and returned.
        /// </summary>
        public static AppSettings CreateInstance()
        {
            if (_Instance == null)
            {
                _Instance = new AppSettings();
            }
            return _Instance;
        }
        /// <summary>
        /// Returns a new SMTPSettings on every path, never null. Nothing is filled unless the
        /// INSTANCE table has an IN_Smtp_ServerName column. Every other IN_ column is optional and
        /// checked on its own, so absent ones stay null and IN_PORT_NUMBER stays 0.
        /// </summary>
        public SMTPSettings GetSMTPSettingsDetails(string Instance)
        {
            SMTPSettings SMTPSET = new SMTPSettings();
            try
            {
                Logger.TraceLog("GetSMTPSettingsDetails Instance :" + Instance, "");

                dtread = Db_Dsread.Tables[INSTANCE];

                if (dtread.Columns.Contains("IN_Smtp_ServerName"))
                {  // Mail send server address
                    // Several matching rows overwrite the same object, so the last row's values
                    // win.
                    DataRow[] dr = dtread.Select("name = '" + EscapeFilterValue(Instance) + "'");
                    for (int i = 0; i < dr.Length; i++)
                    {
                        // Each row has its own try: a failure is logged, the loop moves on, and
                        // values already copied are kept.
                        try
                        {
                            Logger.TraceLog("GetSMTPSettingsDetails Data Table Count : " + Convert.ToString(dr.Length), "");
                            SMTPSET.IN_Smtp_ServerName = dr[i]["IN_Smtp_ServerName"].ToString();
                            if (dtread.Columns.Contains("IN_Smtp_UserName"))
                            {
                                SMTPSET.IN_Smtp_UserName = dr[i]["IN_Smtp_UserName"].ToString();
                            }
                            if (dtread.Columns.Contains("IN_Smtp_Password"))
                            {
                                SMTPSET.IN_Smtp_Password = dr[i]["IN_Smtp_Password"].ToString();
                            }
                            if (dtread.Columns.Contains("IN_PORT_NUMBER"))
                            {
                                int pn;
                                // Example: "465" gives 465, while a blank, non-numeric or "0"
                                // value gives 25.
                                if (dr[i]["IN_PORT_NUMBER"] == null || !int.TryParse(dr[i]["IN_PORT_NUMBER"].ToString(), out pn) || pn == 0)
                                {
                                    SMTPSET.IN_PORT_NUMBER = 25;
                                }
                                else
                                {
                                    SMTPSET.IN_PORT_NUMBER = pn;
                                }
                            }
                            if (dtread.Columns.Contains("IN_MAIL_SEND_METHOD"))
                                SMTPSET.IN_MAIL_SEND_METHOD = dr[i]["IN_MAIL_SEND_METHOD"].ToString();
                            if (dtread.Columns.Contains("IN_WEB_API_KEY"))
                                SMTPSET.IN_WEB_API_KEY = dr[i]["IN_WEB_API_KEY"].ToString();
                            if (dtread.Columns.Contains("IN_WEB_API_URL"))
                                SMTPSET.IN_WEB_API_URL = dr[i]["IN_WEB_API_URL"].ToString();
                            if (dtread.Columns.Contains("IN_Custom_UserName"))
                            {
                                SMTPSET.IN_CUSTOME_USERNAME = dr[i]["IN_Custom_UserName"].ToString();
                            }
                            if (dtread.Columns.Contains("IN_Custom_Password"))
                            {
                                SMTPSET.IN_CUSTOME_PASSWORD = dr[i]["IN_Custom_Password"].ToString();
                            }

                            if (dtread.Columns.Contains("IN_SANS_SERVER_CODE"))
                                SMTPSET.IN_SANS_SERVER_CODE = dr[i]["IN_SANS_SERVER_CODE"].ToString();
                            if (dtread.Columns.Contains("IN_Mail_Send_Service"))
                                SMTPSET.IN_Mail_Send_Service = dr[i]["IN_Mail_Send_Service"].ToString();

                            if (dtread.Columns.Contains("IN_AWS_Access_Key"))
                                SMTPSET.IN_AWS_Access_Key = dr[i]["IN_AWS_Access_Key"].ToString();
                            if (dtread.Columns.Contains("IN_AWS_Secret_Key"))
                                SMTPSET.IN_AWS_Secret_Key = dr[i]["IN_AWS_Secret_Key"].ToString();
                            if (dtread.Columns.Contains("IN_AWS_Config_Set_Name"))
                                SMTPSET.IN_AWS_Config_Set_Name = dr[i]["IN_AWS_Config_Set_Name"].ToString();

                            if (dtread.Columns.Contains("IN_SMTP_CloudStorageEnabled"))
                                SMTPSET.IN_SMTP_CloudStorageEnabled = dr[i]["IN_SMTP_CloudStorageEnabled"].ToString();
                            if (dtread.Columns.Contains("IN_SMTP_CloudStorageAccountName"))
                                SMTPSET.IN_SMTP_CloudStorageAccountName = dr[i]["IN_SMTP_CloudStorageAccountName"].ToString();
                            if (dtread.Columns.Contains("IN_SMTP_CloudStorageAccessKey"))
                                SMTPSET.IN_SMTP_CloudStorageAccessKey = dr[i]["IN_SMTP_CloudStorageAccessKey"].ToString();
                            if (dtread.Columns.Contains("IN_SMTP_CloudStorageContainerName"))
                                SMTPSET.IN_SMTP_CloudStorageContainerName = dr[i]["IN_SMTP_CloudStorageContainerName"].ToString();
                            if (dtread.Columns.Contains("IN_SMTP_CloudStorageDataLink"))
                                SMTPSET.IN_SMTP_CloudStorageDataLink = dr[i]["IN_SMTP_CloudStorageDataLink"].ToString();
                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorLog(ex);
                        }
                    }
                }
                return SMTPSET;
            }
            catch (Exception e)
            {
                Logger.TraceLog("Please Check The GetSMTPSettings Details   \n" + e.StackTrace, "");
                Logger.ErrorLog(e);
                return SMTPSET;
            }
        }
        /// <summary>
        /// Uses the same name lookup as the SMTP method and the same IN_Smtp_ServerName gate, but
        /// reads the SMS columns without Contains checks. If one of them is missing, the outer
        /// catch logs it and the partly filled object is returned.
        /// </summary>
        public SMSSettings GetSMSSettingsDetails(string Instance)
        {
            SMSSettings SMSSET = new SMSSettings();
            try
            {
                Logger.TraceLog("GetSMSSettingsDetails Instance :" + Instance, "");

                dtread = Db_Dsread.Tables[INSTANCE];

                if (dtread.Columns.Contains("IN_Smtp_ServerName"))
                {  // Mail send server address
                    DataRow[] dr = dtread.Select("name = '" + EscapeFilterValue(Instance) + "'");
                    for (int i = 0; i < dr.Length; i++)
                    {
                        #region SET TO MODEL

                        Logger.TraceLog("GetSMSSettingsDetails Data Table Count : " + Convert.ToString(dr.Length), "");
                        SMSSET.IN_api_withoutuser = dr[i]["IN_api_withoutuser"].ToString();
                        SMSSET.IN_api_withuser = dr[i]["IN_api_withuser"].ToString();
                        SMSSET.IN_Route = dr[i]["IN_Route"].ToString();
                        SMSSET.IN_SenderId = dr[i]["IN_SenderId"].ToString();
                        SMSSET.IN_SmsPassword = dr[i]["IN_SmsPassword"].ToString();
                        SMSSET.IN_SmsUserName = dr[i]["IN_SmsUserName"].ToString();
                        #endregion
                    }
                }
                return SMSSET;
            }
            catch (Exception e)
            {
                Logger.TraceLog("Please Check The GetSMSSettings Details   ", "");
                Logger.ErrorLog(e);
                return SMSSET;
            }
        }
    }
}
