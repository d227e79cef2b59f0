/*
 * Per-job settings for the crontab service: a job name, whether to launch or end processes, the
 * repeat period, the first-run hour, the command and arguments, and a holiday-skip flag.
 */
using Platinum.Common.Protocols;
using Platinum.Common.Protocols.Crontab;
using Platinum.Common.Pocos.Service;

namespace Platinum.Crontab
{
    public enum ExecutionType
    {
        Execute,
        Kill,
    }

    public class CrontabConfig
    {
        public string Name { get; set; }
        public ExecutionType ExecutionType { get; set; }
        public Periodicity Periodicity { get; set; }
        /// <summary>
        /// A negative value starts the job now; otherwise this counts hours after midnight today.
        /// </summary>
        public double StartHour { get; set; }
        public string Command { get; set; }
        public string Args { get; set; }
        public bool IsSkipHoliday { get; set; }
    }

    public class CrontabServiceConfig : ManagerBaseConfig
    {
        public CrontabConfig[] CrontabConfigs { get; set; }
    }
}
