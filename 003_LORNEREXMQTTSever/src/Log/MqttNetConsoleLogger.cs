/*
 * Routes MQTTnet's internal log events to the console, colouring each entry by level.
 * ForwardToConsole attaches the private handler to a logger. That handler formats timestamp,
 * thread, source, level, message and any exception into one entry, then passes it to the public
 * PrintToConsole. PrintToConsole writes under a shared lock, so entries from different threads
 * neither interleave nor leave the console in the wrong colour.
 */
using MQTTnet.Diagnostics.Logger;
using System;
using System.Text;

namespace LORNEREX.MQTTSever.Log
{
    public static class MqttNetConsoleLogger
    {
        private static readonly object _lock = new object();
        public static void ForwardToConsole(MqttNetEventLogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // Removing the handler before adding it keeps repeated calls on the same logger from
            // attaching it twice and printing every message twice.
            logger.LogMessagePublished -= PrintToConsole;
            logger.LogMessagePublished += PrintToConsole;
        }

        public static void PrintToConsole(string message, ConsoleColor color)
        {
            lock (_lock)
            {
                // The previous colour is restored after writing, so text printed later elsewhere
                // keeps its usual colour.
                var backupColor = Console.ForegroundColor;
                Console.ForegroundColor = color;
                Console.Write(message);
                Console.ForegroundColor = backupColor;
            }
        }

        private static void PrintToConsole(object sender, MqttNetLogMessagePublishedEventArgs e)
        {
            var logMessage = new StringBuilder();
            logMessage.AppendLine($">> [{e.LogMessage.Timestamp:O}] [{e.LogMessage.ThreadId}] [{e.LogMessage.Source}] [{e.LogMessage.Level}]: {e.LogMessage.Message}");
            if (e.LogMessage.Exception != null)
            {
                logMessage.AppendLine(e.LogMessage.Exception.ToString());
            }

            // Red is the starting value, so any level the switch does not list prints red.
            var color = ConsoleColor.Red;
            switch (e.LogMessage.Level)
            {
                case MqttNetLogLevel.Error:
                    color = ConsoleColor.Red;
                    break;
                case MqttNetLogLevel.Warning:
                    color = ConsoleColor.Yellow;
                    break;
                case MqttNetLogLevel.Info:
                    color = ConsoleColor.Green;
                    break;
                case MqttNetLogLevel.Verbose:
                    color = ConsoleColor.Gray;
                    break;
            }

            PrintToConsole(logMessage.ToString(), color);
        }
    }
}
