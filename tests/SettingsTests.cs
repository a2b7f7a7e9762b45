/*
 * Tests that AppSettings reads the shipped configuration: global mail settings, database, SMTP,
 * SMS and push settings looked up by instance name, and notification function entries with their
 * parameters. It also tests that DynamicAssemblyInfo finds a class by name and calls it by
 * reflection. ErrorLog.Of compares the error log file before and after an action and returns only
 * the newly added text; MailQueueTests uses it too. Because that log is one file, parallel tests
 * would mix their entries, so the assembly runs one test at a time. Greeter gives InvokeFunction a
 * known class inside the test program to load.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

// AppSettings is one instance for the whole program, as in the service: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mailservice.Tests
{
    /// <summary>
    /// Loaded by name in InvokeFunctionFindsABareDllNameBesideTheProgram; Greet("mail", "Hello")
    /// returns "Hello, mail".
    /// </summary>
    public class Greeter
    {
        public string Greet(string name, string greeting)
        {
            return greeting + ", " + name;
        }
    }

    public static class ErrorLog
    {
        // What the action adds to the error log beside the program.
        public static string Of(Action action)
        {
            string path = Path.Combine(Application.StartupPath, "ErrorLog.txt");
            // A missing log counts as length 0, so all text written during the action is returned.
            long before = File.Exists(path) ? new FileInfo(path).Length : 0;
            // An exception from the action is not caught here and skips the log read.
            action();
            string log = File.Exists(path) ? File.ReadAllText(path) : "";
            // If the log grew from 120 to 150 characters, the last 30 are returned. Min makes a
            // log shorter than before yield "" instead of throwing.
            return log.Substring((int)Math.Min(before, log.Length));
        }
    }

    public class SettingsTests
    {
        private readonly AppSettings m_Settings = AppSettings.CreateInstance();

        [Fact]
        public void GlobalSettingsAreReadWithTheirDefaults()
        {
            Assert.Equal("smtp.example.com", m_Settings.m_strSmtp_ServerName);
            Assert.Equal("archive@example.com", m_Settings.m_strGlobe_Blind_Copy_To_Email);
            // The retry limit is held as the string "3", not as a number.
            Assert.Equal("3", m_Settings.m_intMax_Retry_Count);
            Assert.Equal("300", m_Settings.m_strGlobe_RETRY_INETERVAL);
            Assert.Equal("aws-config-set", m_Settings.m_strAWS_Config_Set_Name);
            Assert.Equal(587, m_Settings.PORT_NUMBER);
            Assert.Equal(25, m_Settings.PORT_NUMBER_INTERNAL);
            Assert.True(m_Settings.SSL_ENABLED);
            Assert.False(m_Settings.SSL_ENABLED_INTERNAL);
            // SANS_SERVER_CODE is left out of the shipped file
            Assert.Equal(string.Empty, m_Settings.m_strSans_Server_Code);
        }

        [Fact]
        public void InstanceSettingsAreLookedUpByName()
        {
            // GetDbdetails returns nothing and fills the settings' m_strDb_* fields and the
            // archive path.
            m_Settings.GetDbdetails("BETA");
            Assert.Equal(new[] { "127.0.0.1,1433", "BetaMail", "beta", "beta-password", "archive/beta" },
                new[] { m_Settings.m_strDb_Servername, m_Settings.m_strDb_Name, m_Settings.m_strDb_Username, m_Settings.m_strDb_Password, m_Settings.m_strAttachArchievePath });

            SMTPSettings alpha = m_Settings.GetSMTPSettingsDetails("ALPHA");
            Assert.Equal("smtp.alpha.example.com", alpha.IN_Smtp_ServerName);
            Assert.Equal(2525, alpha.IN_PORT_NUMBER);
            Assert.Equal("alpha-custom", alpha.IN_CUSTOME_USERNAME);
            SMTPSettings beta = m_Settings.GetSMTPSettingsDetails("BETA");
            Assert.Equal(25, beta.IN_PORT_NUMBER);
            Assert.Equal("https://storage.beta.example.com", beta.IN_SMTP_CloudStorageDataLink);

            SMSSettings sms = m_Settings.GetSMSSettingsDetails("BETA");
            Assert.Equal(new[] { "beta-sms", "BETA", "https://sms.example.com/beta/user" }, new[] { sms.IN_SmsUserName, sms.IN_SenderId, sms.IN_api_withuser });

            // The certificate comes back through the ref argument, and the password is the return
            // value.
            string certificate = null;
            Assert.Equal("alpha-push-password", m_Settings.GetPushNotificationDetails("ALPHA", ref certificate));
            Assert.Equal("alpha-push.p12", certificate);
        }

        [Fact]
        public void AnInstanceThatIsNotConfiguredGivesNoSettings()
        {
            // A new AppSettings is used instead of CreateInstance, so the lookups start from an
            // object with no instance values set.
            AppSettings settings = new AppSettings();
            settings.GetDbdetails("GAMMA");
            Assert.Null(settings.m_strDb_Name);
            Assert.Null(settings.GetSMTPSettingsDetails("GAMMA").IN_Smtp_ServerName);
            Assert.Null(settings.GetSMSSettingsDetails("GAMMA").IN_SenderId);
            string certificate = "none";
            Assert.Null(settings.GetPushNotificationDetails("GAMMA", ref certificate));
            // The ref argument is overwritten with null, so the caller's earlier value is not
            // kept.
            Assert.Null(certificate);
        }

        [Fact]
        public void NotificationFunctionsAreReadWithTheirParameters()
        {
            Assert.True(m_Settings.EMAIL_SEND_TO_NOTIFICATION_FUNCTION);
            DynamicAssemblyInfo custom = m_Settings.CUSTOM_MAIL_NOTIFICATION_FUNCTION_SETTINGS;
            Assert.Equal(new[] { "Mailservice.Example.exe", "Mailservice.Example.Notification", "MailNotification" }, new[] { custom.DLL_NAME, custom.CLASS_NAME, custom.FUNCTION_NAME });
            Assert.Equal(new[] { "mail-desk", "urgent" }, custom.PARAMETERS);

            Assert.Equal(2, m_Settings.DYNAMIC_NOTIFICATION_FUNCTIONS.Count);
            DynamicAssemblyInfo report = m_Settings.DYNAMIC_NOTIFICATION_FUNCTIONS[0];
            Assert.Equal("DailyReport", report.FUNCTION_NAME);
            // 24 * 60 = 1440 minutes, so this function runs once a day.
            Assert.Equal(24 * 60, report.INTERVAL_MINTUES);
            // START_TIME uses today's date with the configured time of day, 07:30.
            Assert.Equal(DateTime.Today.AddHours(7).AddMinutes(30), report.START_TIME);
            Assert.Equal(new[] { "report", "daily" }, report.PARAMETERS);
            DynamicAssemblyInfo check = m_Settings.DYNAMIC_NOTIFICATION_FUNCTIONS[1];
            Assert.Equal(75, check.INTERVAL_MINTUES);
            Assert.Equal(new[] { "queue", "hourly" }, check.PARAMETERS);
        }

        [Fact]
        public void InvokeFunctionFindsABareDllNameBesideTheProgram()
        {
            // Only a file name is given, so InvokeFunction must look for it in the program's
            // folder.
            DynamicAssemblyInfo function = new DynamicAssemblyInfo { DLL_NAME = "Mailservice.Tests.exe", CLASS_NAME = "Mailservice.Tests.Greeter", FUNCTION_NAME = "Greet" };
            Assert.Equal("Hello, mail", function.InvokeFunction(new object[] { "mail", "Hello" }));
        }

        [Fact]
        public void InvokeFunctionLogsAndRethrowsAnUnknownClass()
        {
            // Assert.Throws catches the rethrown ArgumentNullException inside the action, so
            // ErrorLog.Of can still return what was logged before the rethrow.
            string log = ErrorLog.Of(() => Assert.Throws<ArgumentNullException>(() =>
                new DynamicAssemblyInfo().InvokeFunction("Mailservice.Tests.exe", "Mailservice.Tests.Missing", "Greet", new object[0])));
            Assert.Contains("InvokeFunction(DynamicAssemblyInfo.cs)", log);
        }
    }
}
