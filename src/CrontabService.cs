/*
 * Turns each configured job into a scheduled task at startup, then runs either a launch handler or
 * a kill handler when the schedule fires. Start passes every job to the base manager's
 * CreateScheduledTask with a handler, an argument array and a first-run time, and the handlers
 * unpack that array with the command always first. A launch reports success as soon as the process
 * starts. A kill reports success unless some matching process could not be ended.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Platinum.Common.Pocos;
using Platinum.Common.Pocos.Exceptions;
using Platinum.Common.Pocos.Service;
using Platinum.Common.Protocols;
using Platinum.Common.Protocols.Crontab;

namespace Platinum.Crontab
{
    public class CrontabService : ManagerBase<CrontabCommand>
    {
        private readonly CrontabServiceConfig _config;

        public CrontabService(CrontabServiceConfig config) : base(config)
        {
            _config = config;
        }

        public override void Start()
        {
            base.Start();
            // A null CrontabConfigs makes this loop throw after base.Start has already run.
            foreach (var crontabConfig in _config.CrontabConfigs)
            {
                // Values outside the two enum cases match neither branch and schedule nothing.
                switch (crontabConfig.ExecutionType)
                {
                    case ExecutionType.Execute:
                        var executeArgs = new[] { crontabConfig.Command, crontabConfig.Args };
                        // A StartHour of 9.5 gives 09:30 today, while any negative value anchors
                        // the schedule at the current moment.
                        if (crontabConfig.StartHour < 0)
                        {
                            CreateScheduledTask(ExecuteTask, executeArgs, crontabConfig.Periodicity, DateTime.Now, crontabConfig.IsSkipHoliday, crontabConfig.Name);
                        }
                        else
                        {
                            CreateScheduledTask(ExecuteTask, executeArgs, crontabConfig.Periodicity, DateTime.Today.AddHours(crontabConfig.StartHour), crontabConfig.IsSkipHoliday, crontabConfig.Name);
                        }
                        break;
                    case ExecutionType.Kill:
                        // Only the command is passed, so Args is ignored for kill jobs and the
                        // command serves as a process-name fragment.
                        var killArgs = new[] { crontabConfig.Command };
                        if (crontabConfig.StartHour < 0)
                            CreateScheduledTask(KillTask, killArgs, crontabConfig.Periodicity, DateTime.Now, crontabConfig.IsSkipHoliday, crontabConfig.Name);
                        else
                            CreateScheduledTask(KillTask, killArgs, crontabConfig.Periodicity, DateTime.Today.AddHours(crontabConfig.StartHour), crontabConfig.IsSkipHoliday, crontabConfig.Name);
                        break;
                }
            }
        }

        private ExecutionState ExecuteTask(string[] args)
        {
            var state = new ExecutionState();
            if (args == null || args.Length < 1)
            {
                throw new StasDataException("Args is null or empty");
            }
            var command = args[0];
            var arguments = "";
            if (args.Length > 1)
                arguments = args[1];

            using var p = new Process();
            p.StartInfo = new ProcessStartInfo(command, arguments);
            // The task neither waits for the process to exit nor checks its exit code, and
            // disposing p releases only the handle without ending the program.
            p.Start();

            state.Success();
            return state;
        }

        private ExecutionState KillTask(string[] args)
        {
            var state = new ExecutionState();
            if (args == null || args.Length < 1)
            {
                throw new StasDataException("Args is null or empty");
            }
            var command = args[0];
            // Matching is a case-sensitive substring of the process name, so "Trade" also ends
            // "TradeMonitor"; every match is ended, and none ending is still success.
            // A match that can't be ended fails the task once the rest are ended.
            Exception error = null;
            Process.GetProcesses().Where(p => p.ProcessName.Contains(command)).ToList().ForEach(p =>
            {
                try { p.Kill(); }
                catch (Exception e) { error = e; }
            });
            // When several kills fail, only the last exception is rethrown.
            if (error != null)
                throw error;

            state.Success();
            return state;
        }
    }
}
