using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using static VIO.Tests.Program_run;

namespace VIO.Tests
{
    /// <summary>
    /// One run of VIO with saved pictures, e-mail and SMS on: alerts start 30 seconds after VIO
    /// starts, so the run waits for that once. The camera shows motion until the first mail is
    /// sent, then still frames until a mail goes out after the quiet frames.
    /// </summary>
    public class Alerts_run
    {
        public readonly string Save_path = New_folder();
        public readonly string Outbox = New_folder();
        public readonly string[] Emails;
        public readonly string[] Sms;

        public Alerts_run()
        {
            Environment.SetEnvironmentVariable("VIO_OUTBOX", this.Outbox);
            Environment.SetEnvironmentVariable("VIO_EMAIL_ACCOUNTS", "home;work");
            var vio = Start(Frames(Moving),
                "DETECTION_SAVE_PICS_ENABLE=0", "DETECTION_SAVE_PICS_PATH=" + this.Save_path, "DETECTION_SAVE_PICS_ROTATION=1", "DETECTION_PLAY_SOUND=1",
                "SMS_ENABLE=0", "SMS_BODY=Motion at home", "SMS_DATE=0", "SMS_MIN_BEFORE=10", "SMS_NUMBERS=+100;+200;",
                "EMAIL_ENABLE=0", "EMAIL_ACCOUNT=1", "EMAIL_SUBJECT=Alert from VIO", "EMAIL_DATE=0", "EMAIL_MAXPICS=5", "EMAIL_MAILTO=a@example.org;b@example.org;");
            try
            {
                Pump_until(() => this.Sent("email").Length > 0, 60);
                Environment.SetEnvironmentVariable("VIO_CAMERA_DIR", Frames(Still));
                Pump_until(() => this.Sent("email").Any(mail => Attachments(mail).Length < 5), 40);
            }
            finally
            {
                Quit(vio);
                Environment.SetEnvironmentVariable("VIO_OUTBOX", null);
                Environment.SetEnvironmentVariable("VIO_EMAIL_ACCOUNTS", null);
            }
            this.Emails = this.Sent("email");
            this.Sms = this.Sent("sms");
        }

        /// <summary>
        /// The messages of that kind in the outbox, oldest first.
        /// </summary>
        private string[] Sent(string kind)
        {
            return Directory.GetFiles(this.Outbox, kind + "-*").OrderBy(name => name, StringComparer.Ordinal).Select(File.ReadAllText).ToArray();
        }

        public static string[] Attachments(string mail)
        {
            return mail.Split('\n').Where(line => line.StartsWith("Attachment: ")).Select(line => line.Substring(12).Trim()).ToArray();
        }
    }

    public class Alerts_tests : IClassFixture<Alerts_run>
    {
        private readonly Alerts_run run;

        public Alerts_tests(Alerts_run run)
        {
            this.run = run;
        }

        [Fact]
        public void On_motion_pictures_are_saved_by_date_and_time_turned_by_the_save_rotation()
        {
            string day = Directory.GetDirectories(this.run.Save_path).Single();
            DateTime unused;
            Assert.True(DateTime.TryParseExact(Path.GetFileName(day), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out unused));
            string[] pictures = Directory.GetFiles(day);
            Assert.True(pictures.Length >= 4);
            foreach (string picture in pictures)
            {
                Assert.Matches(@"^\d\d-\d\d-\d\d(_0\d+)?\.jpg$", Path.GetFileName(picture));
                using (Bitmap saved = new Bitmap(picture))
                {
                    Assert.Equal(new Size(240, 320), saved.Size);
                }
            }
        }

        [Fact]
        public void Pictures_are_mailed_to_every_address_after_max_pics_or_after_quiet_frames()
        {
            string first = this.run.Emails.First();
            Assert.Contains("Account: work", first);
            Assert.Contains("To: a@example.org;", first);
            Assert.Contains("To: b@example.org;", first);
            Assert.Matches(@"Subject: Alert from VIO \S+", first);
            Assert.Equal(5, Alerts_run.Attachments(first).Length);
            Assert.All(Alerts_run.Attachments(first), path => Assert.StartsWith(this.run.Save_path, path));
            Assert.All(Alerts_run.Attachments(first), path => Assert.True(File.Exists(path)));

            // The few motion frames still in flight when the frames turn still stay under the max.
            string after_quiet = this.run.Emails.Last();
            Assert.Equal(2, this.run.Emails.Length);
            Assert.InRange(Alerts_run.Attachments(after_quiet).Length, 1, 4);
        }

        [Fact]
        public void Each_number_gets_one_sms_with_the_body_and_date_and_no_second_within_the_minutes()
        {
            Assert.Equal(2, this.run.Sms.Length);
            Assert.Contains("To: +100", this.run.Sms[0] + this.run.Sms[1]);
            Assert.Contains("To: +200", this.run.Sms[0] + this.run.Sms[1]);
            Assert.All(this.run.Sms, sms => Assert.Matches(@"Body: Motion at home \S+", sms));
        }
    }

    /// <summary>
    /// One run of VIO with mail on and saving off: the pictures to mail wait in VIO's own Temp/.
    /// </summary>
    public class Alerts_without_saving_tests
    {
        [Fact]
        public void With_saving_off_the_pictures_to_mail_are_kept_in_the_Temp_folder_of_VIO_and_not_of_the_working_folder()
        {
            string outbox = New_folder();
            Environment.SetEnvironmentVariable("VIO_OUTBOX", outbox);
            Environment.SetEnvironmentVariable("VIO_EMAIL_ACCOUNTS", "home");
            var vio = Start(Frames(Moving), "DETECTION_SAVE_PICS_ENABLE=1", "DETECTION_PLAY_SOUND=1", "EMAIL_ENABLE=0", "EMAIL_MAXPICS=2", "EMAIL_MAILTO=a@example.org;");
            string own = Path.GetFullPath("Temp/notes.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(own));
            File.WriteAllText(own, "mine");
            try
            {
                Assert.True(Pump_until(() => Directory.GetFiles(outbox, "email-*").Length > 1, 60));
                // After the mail is sent, the live frames beside the pictures are still there.
                Image first = Preview(vio).Image;
                Assert.True(Pump_until(() => Preview(vio).Image != first, 5), "the preview goes on");
            }
            finally
            {
                Quit(vio);
                Environment.SetEnvironmentVariable("VIO_OUTBOX", null);
                Environment.SetEnvironmentVariable("VIO_EMAIL_ACCOUNTS", null);
            }
            foreach (string mail in Directory.GetFiles(outbox, "email-*").OrderBy(name => name, StringComparer.Ordinal).Take(2).Select(File.ReadAllText))
            {
                // The picture that sends a mail is the first of the next.
                Assert.Equal(2, Alerts_run.Attachments(mail).Length);
                Assert.All(Alerts_run.Attachments(mail), path => Assert.StartsWith(App_path + "Temp/", path));
            }
            Assert.Equal("mine", File.ReadAllText(own));
        }
    }
}
