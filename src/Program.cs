/*
 * Loads the crontab settings from a relative path, starts the service, then redraws its snapshot
 * on the console every 30 seconds without end. Any startup failure is logged and raised as a
 * failed assertion.
 */
using System;
using System.Diagnostics;
using log4net;
using Platinum.Common;
using Platinum.Common.Constants;
using Platinum.Common.Pocos;
using Platinum.Common.Protocols;
using Platinum.Common.Protocols.Crontab;
using Platinum.Common.Utils;

[assembly: log4net.Config.XmlConfigurator]

namespace Platinum.Crontab
{
    internal class Program
    {
        private static ILog _logger;

        private static void Main(string[] args)
        {
            _logger = LogManager.GetLogger("Crontab");
            try
            {
                StartCrontabService();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                // Reports the message through the trace listeners before Main returns.
                Trace.Assert(false, ex.Message);
            }
        }

        private static void StartCrontabService()
        {
            // The path resolves against the working directory, so the process must start in a
            // folder whose parent holds Config.
            var config = XmlConfig.ParseFromXml<CrontabServiceConfig>(@"../Config/Crontab.config");

            var crontabService = new CrontabService(config);
            crontabService.Start();
            ConsoleHelper.SetConsole(PlatinumService.Crontab, crontabService.ServiceId);
            // This loop never ends, so StartCrontabService never returns normally.
            while (true)
            {
                Console.Clear();
                Console.Write(crontabService.ServiceSnapshot);
                System.Threading.Thread.Sleep(30000);
            }
        }

        private static void GenerateInvokerCode()
        {
            ProtocalTemplate.GenerateInvokerCode(@"..\..\..\..\Platinum.Common\Platinum.Common\Protocols\Crontab", "Crontab", typeof(CrontabService), "Crontab", true);
        }
    }
}
