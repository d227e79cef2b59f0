/*
 * Sets the console window title to the service name and id, such as "Crontab 7".
 */
using System;
using Platinum.Common.Constants;

namespace Platinum.Common
{
    public static class ConsoleHelper
    {
        public static void SetConsole(PlatinumService service, int serviceId)
        {
            Console.Title = service + " " + serviceId;
        }
    }
}
