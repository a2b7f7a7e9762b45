/*
 * Property bags with no logic. AppSettings.GetSMTPSettingsDetails fills SMTPSettings from the
 * matching INSTANCE row, and GetSMSSettingsDetails fills SMSSettings the same way. CustomEmail and
 * EmailAttachments carry one message and its files.
 */
using System.Collections.Generic;

namespace Mailservice
{
    public class SMTPSettings
    {
        public string IN_Smtp_ServerName { get; set; }
        public string IN_Smtp_UserName { get; set; }
        public string IN_Smtp_Password { get; set; }
        /// <summary>
        /// Stays 0 when the INSTANCE table has no IN_PORT_NUMBER column; when the column exists, a
        /// blank, non-numeric or zero value becomes 25.
        /// </summary>
        public int IN_PORT_NUMBER { get; set; }
        public string IN_MAIL_SEND_METHOD { get; set; }
        public string IN_WEB_API_KEY { get; set; }
        public string IN_CUSTOME_USERNAME { get; set; }
        public string IN_CUSTOME_PASSWORD { get; set; }
        public string IN_WEB_API_URL { get; set; }

        public string IN_SANS_SERVER_CODE { get; set; }
        public string IN_SANS_DB_NAME { get; set; }
        public string IN_SANS_MAIL_ID { get; set; }

        public string IN_Mail_Send_Service { get; set; }
        public string IN_AWS_Access_Key { get; set; }
        public string IN_AWS_Secret_Key { get; set; }
        public string IN_AWS_Config_Set_Name { get; set; }

        /// <summary>
        /// These cloud storage values, the enabled flag included, are kept as raw text from the
        /// settings file, not parsed into other types.
        /// </summary>
        public string IN_SMTP_CloudStorageEnabled { get; set; }
        public string IN_SMTP_CloudStorageAccountName { get; set; }
        public string IN_SMTP_CloudStorageAccessKey { get; set; }
        public string IN_SMTP_CloudStorageContainerName { get; set; }
        public string IN_SMTP_CloudStorageDataLink { get; set; }

    }

    public class CustomEmail
    {
        public string EMailBody { get; set; }
        public string EmailSubject { get; set; }
        public string EMailTo { get; set; }
        public string EMailCC { get; set; }
        /// <summary>
        /// No constructor creates this list, so it is null until a caller assigns one.
        /// </summary>
        public List<EmailAttachments> EmailAttachments { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class EmailAttachments
    {
        public string FileContents { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
    }

    public class SMSSettings
    {
        public string IN_SmsUserName { get; set; }
        public string IN_SmsPassword { get; set; }
        public string IN_SenderId { get; set; }
        public string IN_Route { get; set; }
        public string IN_httpApi { get; set; }
        public string IN_api_withoutuser { get; set; }
        public string IN_api_withuser { get; set; }
    }
}
