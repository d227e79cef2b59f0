/*
 * Keeps a list of named scheduled tasks, runs each one once its next-run time has passed, and
 * reschedules it by its periodicity. Subclasses add tasks through CreateScheduledTask. Start
 * launches a background thread that polls the list about every 200 ms and runs the due tasks one
 * after another on that thread. Changes to the list and to task state are made under a lock on the
 * list, while the task delegate itself runs outside the lock. ServiceSnapshot renders one status
 * line per task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Platinum.Common.Protocols;

namespace Platinum.Common.Pocos.Service
{
    public class ManagerBaseConfig
    {
        public int ServiceId { get; set; }
        // Dates on which, as on weekends, a task that skips holidays doesn't run.
        public DateTime[] Holidays { get; set; }
    }

    /// <summary>
    /// Runs the scheduled tasks on a background thread; ServiceSnapshot describes them.
    /// </summary>
    public abstract class ManagerBase<TCommand>
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ManagerBase<TCommand>));
        private readonly ManagerBaseConfig _config;
        /// <summary>
        /// Also serves as the lock object shared by the snapshot, the polling thread and task
        /// creation.
        /// </summary>
        private readonly List<ScheduledTask> _tasks = new List<ScheduledTask>();

        protected ManagerBase(ManagerBaseConfig config)
        {
            _config = config;
        }

        public int ServiceId => _config.ServiceId;

        public string ServiceSnapshot
        {
            get
            {
                lock (_tasks)
                {
                    // Each task gives one line, such as "name | Daily | next: none | last: never |
                    // not run"; a null NextRun prints "none" and a null LastRun prints "never".
                    return GetType().Name + " " + ServiceId + "\n" + string.Concat(_tasks.Select(t =>
                        $"{t.Name} | {t.Periodicity} | next: {t.NextRun?.ToString(TimeFormat) ?? "none"} | last: {t.LastRun?.ToString(TimeFormat) ?? "never"} | {t.LastResult}\n"));
                }
            }
        }

        public virtual void Start()
        {
            new Thread(() =>
            {
                while (true)
                {
                    List<ScheduledTask> due;
                    // Due tasks are copied under the lock so they run without holding it. A task
                    // whose NextRun is null never counts as due, because a lifted comparison with
                    // null is false.
                    lock (_tasks)
                        due = _tasks.Where(t => t.NextRun <= DateTime.Now).ToList();
                    // Tasks run in sequence on this thread, so a slow task delays the others and
                    // the next poll.
                    due.ForEach(Run);
                    Thread.Sleep(200);
                }
            }) { IsBackground = true }.Start();
        }

        protected void CreateScheduledTask(Func<string[], ExecutionState> task, string[] args, Periodicity periodicity, DateTime startTime, bool isSkipHoliday, string name)
        {
            lock (_tasks)
                _tasks.Add(new ScheduledTask { Task = task, Args = args, Periodicity = periodicity, NextRun = startTime, IsSkipHoliday = isSkipHoliday, Name = name });
        }

        private void Run(ScheduledTask t)
        {
            // Value cannot throw here because only tasks with a non-null NextRun pass the due
            // filter.
            var scheduled = t.NextRun.Value;
            var day = scheduled.DayOfWeek;
            string result;
            // The check uses the scheduled date, not today's. A null Holidays array counts as no
            // holidays. Because Contains compares against scheduled.Date, holiday entries match
            // only when they are midnight values.
            if (t.IsSkipHoliday && (day == DayOfWeek.Saturday || day == DayOfWeek.Sunday || (_config.Holidays ?? new DateTime[0]).Contains(scheduled.Date)))
                result = "skipped (holiday)";
            else
            {
                try
                {
                    // A false result is recorded as failed but, like a thrown exception, the task
                    // is still rescheduled below.
                    result = t.Task(t.Args).IsSuccess ? "success" : "failed";
                }
                catch (Exception ex)
                {
                    Logger.Error(t.Name + " failed: " + ex.Message, ex);
                    result = "failed: " + ex.Message;
                }
            }

            // Once, and any value without a case, gives a zero period, which leaves NextRun null
            // so the task never runs again.
            var period = t.Periodicity switch
            {
                Periodicity.Minutely => TimeSpan.FromMinutes(1),
                Periodicity.Hourly => TimeSpan.FromHours(1),
                Periodicity.Daily => TimeSpan.FromDays(1),
                Periodicity.Weekly => TimeSpan.FromDays(7),
                _ => TimeSpan.Zero,
            };
            DateTime? next = null;
            if (period > TimeSpan.Zero)
            {
                // The next run counts from the scheduled time, not from when the task finished,
                // and the loop skips missed slots. For example, an Hourly task scheduled at 09:00
                // and run at 11:30 steps to 10:00, then 11:00, then 12:00.
                next = scheduled + period;
                while (next <= DateTime.Now)
                    next += period;
            }
            lock (_tasks)
            {
                // LastRun records when the task finished, not when it was scheduled.
                t.LastRun = DateTime.Now;
                t.LastResult = result;
                t.NextRun = next;
            }
        }

        private class ScheduledTask
        {
            public string Name;
            public Func<string[], ExecutionState> Task;
            public string[] Args;
            public Periodicity Periodicity;
            public bool IsSkipHoliday;
            public DateTime? NextRun;
            public DateTime? LastRun;
            /// <summary>
            /// Shown in the snapshot until the task first runs or is skipped.
            /// </summary>
            public string LastResult = "not run";
        }
    }
}
