// Stand-in for the logging of the maker's Lornevia.CommonAndInterfaces library, which is not to be
// had: messages go to the trace listeners and to the status message sink that the host hands in.
using System;
using System.Diagnostics;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
    public enum MessageType
    {
        Debug,
        Warning,
        Error
    }

    public static class MsgLog
    {
        private static IStatusMessageSink3 _sink;

        public static void Initialize(object sink)
        {
            _sink = sink as IStatusMessageSink3;
        }

        public static void LogDebugMessage(string message)
        {
            Log(MessageType.Debug, message);
        }

        public static void LogWarningMessage(string message)
        {
            Log(MessageType.Warning, message);
        }

        public static void LogExMessage(string message, Exception ex)
        {
            LogExMessage(message, ex, MessageType.Error, false);
        }

        public static void LogExMessage(string message, Exception ex, MessageType type, bool withStackTrace)
        {
            Log(type, message + " " + (withStackTrace ? ex.ToString() : ex.Message));
        }

        private static void Log(MessageType type, string message)
        {
            string line = type + ": " + message;
            Trace.WriteLine(line);
            if (_sink != null)
            {
                _sink.PostMessage(line);
            }
        }
    }

    /// <summary>Keeps the logger that message utilities write to.</summary>
    public static class MessageUtilities
    {
        public static IStatusMessageLogger Logger { get; private set; }

        public static void Initialize(IStatusMessageLogger logger)
        {
            Logger = logger;
        }
    }
}
