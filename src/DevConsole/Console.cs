using System;
using System.Collections.Generic;
using ProjectAutomata;
using ProjectAutomata.Events;

namespace DevConsole
{
    /// <summary>
    /// The developer console: holds the commands by name, runs a typed line
    /// ("name arguments...") and keeps the lines written to it.
    /// </summary>
    public static class Console
    {
        private static readonly Dictionary<string, CommandBase> commands = new Dictionary<string, CommandBase>(StringComparer.OrdinalIgnoreCase);

        public static readonly List<string> lines = new List<string>();

        /// <summary>
        /// A command with the name of an earlier one replaces it.
        /// </summary>
        public static void AddCommand(CommandBase command)
        {
            commands[command.name] = command;
        }

        /// <summary>
        /// Runs the command named by the line's first word with the rest of the line. An unknown
        /// name, bad arguments or a failing command are written to the console as errors.
        /// </summary>
        public static void ExecuteCommand(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string name = space < 0 ? line : line.Substring(0, space);
            if (name == "help")
            {
                foreach (CommandBase c in commands.Values)
                    c.ShowHelp();
                return;
            }
            if (!commands.TryGetValue(name, out CommandBase command))
            {
                LogError("Command " + name + " not found");
                return;
            }
            try
            {
                command.Execute(space < 0 ? "" : line.Substring(space + 1).Trim());
            }
            catch (Exception e)
            {
                LogError(name + ": " + e.Message);
                return;
            }
            EventDispatcher dispatcher = ManagerBehaviour<EventDispatcher>.instance;
            if (dispatcher)
                dispatcher.DispatchEvent(new ConsoleCommandExecuteEvent());
        }

        public static void Log(string text)
        {
            lines.Add(text);
        }

        public static void LogInfo(string text)
        {
            Log("[Info] " + text);
        }

        public static void LogWarning(string text)
        {
            Log("[Warning] " + text);
        }

        public static void LogError(string text)
        {
            Log("[Error] " + text);
        }
    }
}
