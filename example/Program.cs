/*
 * Runs one pass of the mail service for one instance. It reads that instance's SMTP settings,
 * opens its database, calls CreateMailTable and adds one mail row. It then passes each active
 * mail's id to the configured mail notification function, marking the mail complete or failed.
 * Finally it calls every dynamic notification function and prints the status and retry count of
 * each row that FilterMaildetails returns.
 */
using System;
using System.Data;
using System.Linq;

namespace Mailservice.Example
{
    // The notification plug-in that the shipped Mailsetup.xml names: each function prints what it is given.
    public class Notification
    {
        public void MailNotification(long mailId, string desk, string priority)
        {
            Console.WriteLine("MailNotification: mail " + mailId + ", " + desk + ", " + priority);
        }

        public void DailyReport(string name, string period)
        {
            Console.WriteLine("DailyReport: " + name + ", " + period);
        }

        public void QueueCheck(string name, string period)
        {
            Console.WriteLine("QueueCheck: " + name + ", " + period);
        }
    }

    // Runs the mail queue of one instance once: dotnet run --project example [instance]
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppSettings settings = AppSettings.CreateInstance();
            MailProcess mail = new MailProcess();
            // Without an argument, the name column of the first instance row is used, and an empty
            // instance table makes Rows[0] throw.
            string instance = args.Length > 0 ? args[0] : (string)mail.GetInstanceServerDetails().Rows[0]["name"];
            SMTPSettings smtp = settings.GetSMTPSettingsDetails(instance);
            Console.WriteLine("Instance " + instance + ", SMTP server " + smtp.IN_Smtp_ServerName + ":" + smtp.IN_PORT_NUMBER);

            mail.OpenConnection(instance);
            mail.CreateMailTable();
            mail.CommandText = "INSERT INTO tblMail (MAIL_STATUS) VALUES (0)";
            // Each run adds one more row this way, so the table grows by one mail per run.
            mail.ExecuteNonQuery();

            foreach (DataRow row in mail.GetAllActiveMails().Rows)
            {
                long mailId = (long)row["MAIL_ID"];
                mail.SetTempProcess(mailId);
                if (mail.GetCurrentActiveMailId(mailId).Rows.Count > 0 && settings.EMAIL_SEND_TO_NOTIFICATION_FUNCTION)
                {
                    DynamicAssemblyInfo custom = settings.CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS;
                    try
                    {
                        // The mail id goes first and the configured PARAMETERS follow, so for the
                        // shipped MailNotification they must be the desk and priority strings.
                        custom.InvokeFunction(new object[] { mailId }.Concat(custom.PARAMETERS).ToArray());
                        mail.UpdateCompleteFlag(mailId);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Mail " + mailId + " failed: " + e.Message);
                        // An exception from the function or from UpdateCompleteFlag marks the mail
                        // failed, and the loop goes on to the next mail.
                        mail.UpdateFailureFlag(mailId);
                    }
                }
            }

            foreach (DynamicAssemblyInfo function in settings.DYNAMIC_NOTIFICATION_FUNCTIONS)
            {
                // These calls get no mail id and are not guarded, so an exception here ends the
                // run before the listing.
                function.InvokeFunction(function.PARAMETERS.ToArray<object>());
            }

            foreach (DataRow row in mail.FilterMaildetails("").Rows)
            {
                Console.WriteLine("Mail " + row["MAIL_ID"] + ": status " + row["MAIL_STATUS"] + ", retries " + row["MAIL_NO_OF_RETRY"]);
            }
        }
    }
}
