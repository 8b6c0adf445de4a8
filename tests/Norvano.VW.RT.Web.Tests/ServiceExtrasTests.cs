/*
 * Drives the running sample site through Browser sessions and checks what lands on disk (mail
 * files in the App_Data pickup folder, audit lines in Trace.log), the report launcher answer, and,
 * in-process, the OU time-zone conversion. The tests share one site through the "site" collection,
 * so each first counts the mails or audit lines already there and looks only at those added by its
 * own requests. Mails polls, because mail is written in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Norvano.VW.RT.Mail.SecondFactor;
using Norvano.VW.RT.Web.Core;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>Around a service: mail, second factor, reports, audit, time zones.</summary>
    [Collection("site")]
    public class ServiceExtrasTests
    {
        private static readonly string AppData = Path.Combine(SiteFixture.Root, "site", "App_Data");
        private readonly SiteFixture _site;

        public ServiceExtrasTests(SiteFixture site)
        {
            _site = site;
        }

        private Browser OnSample()
        {
            return new Browser(_site).SignedIn().Opened();
        }

        private static XDocument Task(Browser browser, string task, string type, string code, string query = "")
        {
            // The code goes into the txtcode control and the type into the scri TaskType
            // attribute; query extends the sample screen query, for example with PIR.
            return browser.Send(task, Browser.Scri("<c n=\"txtcode\" v=\"" + code + "\"/>", " TaskType=\"" + type + "\""), Browser.Sample + query);
        }

        /// <summary>The mails in the pickup folder; waits up to 5 s for more than <paramref name="known"/> (mail is sent in the background).</summary>
        private static string[] Mails(int known = int.MaxValue)
        {
            string folder = Path.Combine(AppData, "MailPickup");
            string[] mails = new string[0];
            // The first pass always runs; further passes go on while the count is still at most
            // known, each followed by a 100 ms pause, so there are at most 50 reads.
            for (int i = 0; i < 50 && (i == 0 || mails.Length <= known); i++, Thread.Sleep(100))
                mails = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.eml").ToArray() : mails;
            return mails;
        }

        private static string[] Audits(string evt, string activity = "sampleact")
        {
            // The trailing space after the event keeps samplemail from matching samplemailfail
            // lines.
            return File.ReadAllLines(Path.Combine(AppData, "Trace.log")).Where(l => l.Contains("activity=" + activity + " event=" + evt + " ")).ToArray();
        }

        [Fact]
        public void MailFollowsASuccessfulTaskAndNotAFailedOne()
        {
            Browser browser = OnSample();
            string[] before = Mails();
            Assert.Empty(Task(browser, "samplemail", "trans", "M1").Root.Element("mi").Elements());
            // Except and Single require exactly one new mail file beyond those seen before the
            // task.
            string mail = File.ReadAllText(Mails(before.Length).Except(before).Single());
            Assert.Contains("To: \"demo\" <demo@example.com>", mail);
            Assert.Contains("Subject: Sample record saved", mail);
            Assert.Contains("The sample record was saved & checked.", mail);

            before = Mails();
            Assert.Equal("The sample record could not be saved.", (string)Task(browser, "samplemailfail", "trans", "M2").Root.Element("mi").Element("msg").Attribute("ds"));
            // Gives background sending time to write a mail before the counts are compared.
            Thread.Sleep(1500);
            Assert.Equal(before.Length, Mails().Length);
        }

        [Fact]
        public void SendCodeMailsTheTimeBasedPasscodeOfTheUsersSecret()
        {
            Browser browser = OnSample();
            string[] before = Mails();
            browser.Send("tsksendcode");
            string mail = File.ReadAllText(Mails(before.Length).Except(before).Single());
            int code = int.Parse(Regex.Match(mail, "passcode for user demo: (\\d{6})").Groups[1].Value);
            byte[] secret = new Base32Encoder().Decode("MGFDXZ26WMQHF7F6");
            // The mailed code must validate against that secret at test time.
            Assert.True(TimeBasedOneTimeCode.IsValid(secret, code, 1, 30, 6));
        }

        [Fact]
        public void ReportTaskAnswersWithTheLauncherOfItsCustomAttributes()
        {
            // The PIR value is sent as Base64-encoded UTF-8 text.
            XDocument answer = Task(OnSample(), "samplereport", "report", "R1", "&PIR=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("true")));
            Assert.Empty(answer.Root.Element("mi").Elements());
            Assert.Equal("report", (string)answer.Root.Attribute("lm"));
            // Compared as an exact string, so both the parameter order and the encoded values
            // matter.
            Assert.Equal("../ilrt/crystal_report_launcher.aspx?AC=c2FtcGxlYWN0&IL=c2FtcGxlaWxibw==", (string)answer.Root.Attribute("url"));
        }

        [Fact]
        public void EachUserTaskIsAuditedWithItsOutcome()
        {
            Browser browser = OnSample();
            // Counts are taken first because other tests on the shared site may already have
            // written audit lines for these events.
            int saved = Audits("samplemail").Length, failed = Audits("samplemailfail").Length;
            Task(browser, "samplemail", "trans", "A1");
            Task(browser, "samplemailfail", "trans", "A2");
            // Skip passes the earlier lines; Single then requires exactly one new line per task.
            Assert.EndsWith("status=SUCCESS", Audits("samplemail").Skip(saved).Single());
            Assert.EndsWith("status=FAILURE", Audits("samplemailfail").Skip(failed).Single());
        }

        [Fact]
        public void ALaunchThatFailsAfterASuccessfulTaskIsAuditedAsAFailure()
        {
            Browser browser = OnSample();
            int launched = Audits("tskstdlaunch", "ghostact").Length;
            Task(browser, "samplesave", "trans", "A3");
            // A non-empty message list means the launch was answered with a message.
            Assert.NotEmpty(browser.Get("comp=SAMPLE&act=ghostact&ilbo=ghostilbo&type=2&event=tskstdlaunch").Root.Element("mi").Elements());
            // The failure is audited under the launched activity even though the preceding task in
            // the same session succeeded.
            Assert.EndsWith("status=FAILURE", Audits("tskstdlaunch", "ghostact").Skip(launched).Single());
        }

        [Fact]
        public void OuTimeZonesConvertToUtcWithAndWithoutDaylightSaving()
        {
            VWTiimeZoneInfoManipulator zones = new VWTiimeZoneInfoManipulator();
            // Central European: +1 h, +2 h from the last Sunday of March 02:00 to the last Sunday of October 03:00.
            VWTimeZoneInfo.VWAdjustmentRule summer = zones.CreateAdjustmentRule("cet_2024",
                zones.CreateTransitionTime(new DateTime(2024, 1, 1, 2, 0, 0), 1, DayOfWeek.Sunday, 5, 3),
                zones.CreateTransitionTime(new DateTime(2024, 1, 1, 3, 0, 0), 1, DayOfWeek.Sunday, 5, 10),
                new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), TimeSpan.FromHours(1));
            zones.MapTimezoneInfo("1", zones.CreateTimezoneInfo("IST", "India", "IST", "", false, new TimeSpan(5, 30, 0)));
            zones.MapTimezoneInfo("2", zones.CreateTimezoneInfo("CET", "Central Europe", "CET", "CEST", true, TimeSpan.FromHours(1),
                new List<VWTimeZoneInfo.VWAdjustmentRule> { summer }));

            // Local to UTC: start from the base offset and add each rule's delta when the local
            // time falls in its window, start inclusive and end exclusive. For OU 2 at 1 July
            // 12:00, 1 h + 1 h = 2 h gives 10:00; on 1 December only 1 h applies, giving 11:00.
            Func<string, DateTime, DateTime> toUtc = (ou, local) =>
            {
                VWTimeZoneInfo zone = zones.GetTimezoneInfoForOu(ou);
                TimeSpan offset = zone.BaseUTCOffset;
                // A zone with null rules contributes only its base offset.
                foreach (VWTimeZoneInfo.VWAdjustmentRule rule in zone.AdjustmentRules ?? new List<VWTimeZoneInfo.VWAdjustmentRule>())
                    if (local >= zones.CalculateDateTime(rule.DaylightTransitionStart) && local < zones.CalculateDateTime(rule.DaylightTransitionEnd))
                        offset += rule.DaylightDelta;
                return local - offset;
            };
            Assert.Equal(new DateTime(2024, 3, 31, 2, 0, 0), zones.CalculateDateTime(summer.DaylightTransitionStart));
            Assert.Equal(new DateTime(2024, 10, 27, 3, 0, 0), zones.CalculateDateTime(summer.DaylightTransitionEnd));
            // OU 1 has a 5:30 offset and no daylight saving: 12:00 − 5:30 = 06:30.
            Assert.Equal(new DateTime(2024, 7, 1, 6, 30, 0), toUtc("1", new DateTime(2024, 7, 1, 12, 0, 0)));
            Assert.Equal(new DateTime(2024, 7, 1, 10, 0, 0), toUtc("2", new DateTime(2024, 7, 1, 12, 0, 0)));
            Assert.Equal(new DateTime(2024, 12, 1, 11, 0, 0), toUtc("2", new DateTime(2024, 12, 1, 12, 0, 0)));
            // Expected on 1 June 2024, which is a Saturday, the weekday passed.
            Assert.Equal(new DateTime(2024, 6, 1, 0, 0, 0), zones.CalculateDateTime(zones.CreateTransitionTime(new DateTime(2024, 1, 1), 1, DayOfWeek.Saturday, 1, 6)));
            // 15 April is expected here even though 15 April 2024 is a Monday, not the Sunday
            // passed.
            Assert.Equal(new DateTime(2024, 4, 15, 0, 0, 0), zones.CalculateDateTime(zones.CreateTransitionTime(new DateTime(2024, 1, 1), 15, DayOfWeek.Sunday, 1, 4)));
        }
    }
}
