/*
 * Defines how often a scheduled task repeats, and writes a C# source file holding a command enum
 * built from a service type's own public methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Platinum.Common.Protocols
{
    /// <summary>
    /// ManagerBase gives Once no next run, so such a task runs a single time.
    /// </summary>
    public enum Periodicity
    {
        Once,
        Minutely,
        Hourly,
        Daily,
        Weekly,
    }

    public static class ProtocalTemplate
    {
        // Writes one enum member per public instance method that serviceType declares itself.
        public static void GenerateInvokerCode(string folder, string name, Type serviceType, string protocol, bool overwrite)
        {
            var path = Path.Combine(folder, name + "Command.cs");
            if (File.Exists(path) && !overwrite)
                return;

            // IsSpecialName filters out property and event accessors and operator methods, leaving
            // ordinary methods.
            var members = serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => !m.IsSpecialName)
                .Select(m => "        " + m.Name + ",\n");
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, "namespace Platinum.Common.Protocols." + protocol + "\n{\n    public enum " + name + "Command\n    {\n"
                + string.Concat(members) + "    }\n}\n");
        }
    }
}
