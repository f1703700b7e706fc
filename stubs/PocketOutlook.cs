// Stand-in for the Windows Mobile messaging API (the phone's mail and SMS). The accounts are the
// names in the environment variable VIO_EMAIL_ACCOUNTS, separated by ';'. A message sent is
// written as a text file into the outbox: the folder named by VIO_OUTBOX, else Outbox/ beside
// VIO.exe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class Account
    {
        public string Name;

        public Account(string name)
        {
            this.Name = name;
        }
    }

    /// <summary>
    /// The phone's messaging store: its e-mail accounts.
    /// </summary>
    public class OutlookSession
    {
        public List<Account> EmailAccounts = new List<Account>();

        public OutlookSession()
        {
            string accounts = Environment.GetEnvironmentVariable("VIO_EMAIL_ACCOUNTS");
            if (!String.IsNullOrEmpty(accounts))
            {
                foreach (string name in accounts.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    this.EmailAccounts.Add(new Account(name));
                }
            }
        }
    }

    public class Recipient
    {
        public string Address;

        public Recipient(string address)
        {
            this.Address = address;
        }
    }

    public class Attachment
    {
        public string FileName;

        public Attachment(string fileName)
        {
            this.FileName = fileName;
        }
    }

    public class EmailMessage
    {
        public List<Recipient> To = new List<Recipient>();
        public string Subject;
        public List<Attachment> Attachments = new List<Attachment>();

        /// <summary>
        /// Sends the mail through the account: writes it into the outbox.
        /// </summary>
        public void Send(string account)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Account: " + account);
            foreach (Recipient recipient in this.To)
            {
                text.AppendLine("To: " + recipient.Address);
            }
            text.AppendLine("Subject: " + this.Subject);
            foreach (Attachment attachment in this.Attachments)
            {
                text.AppendLine("Attachment: " + attachment.FileName);
            }
            Outbox.Write("email", text.ToString());
        }
    }

    public class SmsMessage
    {
        public List<Recipient> To = new List<Recipient>();
        public string Body;

        /// <summary>
        /// Sends the SMS: writes it into the outbox.
        /// </summary>
        public void Send()
        {
            StringBuilder text = new StringBuilder();
            foreach (Recipient recipient in this.To)
            {
                text.AppendLine("To: " + recipient.Address);
            }
            text.AppendLine("Body: " + this.Body);
            Outbox.Write("sms", text.ToString());
        }
    }

    /// <summary>
    /// The folder where sent messages land, one file each.
    /// </summary>
    static class Outbox
    {
        private static readonly object write_lock = new object();

        public static void Write(string kind, string text)
        {
            string folder = Environment.GetEnvironmentVariable("VIO_OUTBOX");
            if (String.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Outbox");
            }
            Directory.CreateDirectory(folder);
            lock (write_lock)
            {
                string name = kind + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");
                int cnt = 1;
                string path = Path.Combine(folder, name + ".txt");
                while (File.Exists(path))
                {
                    cnt = cnt + 1;
                    path = Path.Combine(folder, name + "_" + cnt + ".txt");
                }
                File.WriteAllText(path, text);
            }
        }
    }
}
