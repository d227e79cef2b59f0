/*
 * Exercises CrontabService end to end through Start and ServiceSnapshot, using real files and
 * processes in the temp folder. Most tests build a service with the Start helper. They poll the
 * snapshot or the file system for up to about five seconds, then assert on the snapshot text,
 * whose format comes from ManagerBase.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Platinum.Common.Protocols;
using Platinum.Common.Utils;
using Xunit;

namespace Platinum.Crontab.Tests
{
    public class CrontabTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temp path, used as
        /// a file or, in the generator test, as a folder.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private static CrontabService Start(params CrontabConfig[] jobs)
        {
            // Today is listed as a holiday, so any job that skips holidays is skipped whenever its
            // run falls today.
            var service = new CrontabService(new CrontabServiceConfig { ServiceId = 7, Holidays = new[] { DateTime.Today }, CrontabConfigs = jobs });
            service.Start();
            return service;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Gives up silently after 50 tries of 100 ms; the assertions that follow then report
            // the failure.
            for (var i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void ShippedConfigStartsItsJobs()
        {
            var service = new CrontabService(XmlConfig.ParseFromXml<CrontabServiceConfig>("Crontab.config"));
            service.Start();
            // Expects service id 1 and the TouchSample and KillSample task lines first, in that
            // order.
            Assert.Matches("^CrontabService 1\nTouchSample .*\nKillSample ", service.ServiceSnapshot);
        }

        [Fact]
        public void ExecuteStartsTheProgramAndAFaultyJobFailsAlone()
        {
            // The test expects a StartHour of -1 to make both jobs due at once, and the job with
            // no Command to fail without stopping the touch job.
            var service = Start(new CrontabConfig { Name = "touch", StartHour = -1, Command = "touch", Args = _file }, new CrontabConfig { Name = "nocommand", StartHour = -1 });
            WaitFor(() => File.Exists(_file) && service.ServiceSnapshot.Contains("failed"));
            Assert.True(File.Exists(_file));
            // A Once job shows "next: none" after running, and the faulty job's line must carry an
            // exception message after "failed:".
            Assert.Matches(@"touch \| Once \| next: none \| last: [^|]+ \| success\n.*\| failed: \w+", service.ServiceSnapshot);
        }

        [Fact]
        public void KillEndsTheMatchingProcess()
        {
            var name = "ctk" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var program = Path.Combine(Path.GetTempPath(), name);
            // Copies sleep under a unique name so only this process matches, and only the first 10
            // characters of that name are given to the kill job.
            File.Copy("/bin/sleep", program);
            var process = Process.Start(program, "60");
            Start(new CrontabConfig { Name = "kill", ExecutionType = ExecutionType.Kill, StartHour = -1, Command = name.Substring(0, 10) });
            WaitFor(() => process.HasExited);
            Assert.True(process.HasExited);
            File.Delete(program);
        }

        [Fact]
        public void LaterJobWaitsAndHolidayIsSkippedWhileTheScheduleGoesOn()
        {
            // The hour of day an hour from now, so the later job cannot come due during the test.
            var later = (DateTime.Now - DateTime.Today).TotalHours + 1;
            var before = DateTime.Now;
            var service = Start(new CrontabConfig { Name = "later", StartHour = later, Command = "touch", Args = _file },
                new CrontabConfig { Name = "holiday", Periodicity = Periodicity.Minutely, StartHour = -1, Command = "touch", Args = _file, IsSkipHoliday = true });
            WaitFor(() => service.ServiceSnapshot.Contains("skipped (holiday)"));
            var snapshot = service.ServiceSnapshot;
            Assert.Contains("later | Once | next: " + DateTime.Today.AddHours(later).ToString("yyyy-MM-dd HH:mm:ss") + " | last: never", snapshot);
            Assert.Contains("| skipped (holiday)", snapshot);
            // The file is absent because the holiday job was skipped rather than run, and the
            // later job has not started.
            Assert.False(File.Exists(_file));
            // Reads the holiday job's 19-character next-run timestamp; skipping still advances the
            // schedule, so the next run must be no more than a minute after now.
            var next = DateTime.Parse(snapshot.Split("holiday | Minutely | next: ")[1].Substring(0, 19));
            Assert.InRange(next, before.AddMinutes(1).AddSeconds(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GeneratorWritesTheCommandEnumAndKeepsAnExistingFile()
        {
            var path = Path.Combine(_file, "CrontabCommand.cs");
            // The expected text implies that Start is the only public instance method
            // CrontabService declares.
            ProtocalTemplate.GenerateInvokerCode(_file, "Crontab", typeof(CrontabService), "Crontab", true);
            Assert.Equal("namespace Platinum.Common.Protocols.Crontab\n{\n    public enum CrontabCommand\n    {\n        Start,\n    }\n}\n", File.ReadAllText(path));
            File.WriteAllText(path, "kept");
            // With overwrite false, the existing file is left untouched.
            ProtocalTemplate.GenerateInvokerCode(_file, "Crontab", typeof(CrontabService), "Crontab", false);
            Assert.Equal("kept", File.ReadAllText(path));
        }
    }
}
