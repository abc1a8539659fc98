// Stand-in for the Unity engine (UnityEngine): Debug logging to standard output / standard error, also raised through
// Application.logMessageReceived. Debug.isDebugBuild is true only when the environment variable UNITY_DEBUG_BUILD is 1/true.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD");
                return v != null && (v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("yes", StringComparison.OrdinalIgnoreCase));
            }
        }

        public static void Log(object message) { Write(LogType.Log, message); }

        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }

        public static void LogWarning(object message) { Write(LogType.Warning, message); }

        public static void LogError(object message) { Write(LogType.Error, message); }

        /// <summary>
        /// The context object is ignored here, so the message is printed like any other error;
        /// Unity uses it to link the message to that object in the Editor.
        /// </summary>
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }

        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

        public static void LogException(Exception exception) { LogException(exception, null); }

        internal static void LogException(Exception exception, Object context)
        {
            string text = exception.GetType().FullName + ": " + exception.Message;
            Emit(LogType.Exception, text, exception.StackTrace ?? "", exception.ToString());
        }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message is Object o && o == null ? "null" : message.ToString();
            Emit(type, text, "", text);
        }

        static void Emit(LogType type, string condition, string stackTrace, string printed)
        {
            switch (type)
            {
                case LogType.Log: Console.Out.WriteLine(printed); break;
                case LogType.Warning: Console.Error.WriteLine("Warning: " + printed); break;
                case LogType.Exception: Console.Error.WriteLine("Exception: " + printed); break;
                default: Console.Error.WriteLine("Error: " + printed); break;
            }
            Application.RaiseLog(condition, stackTrace, type);
        }
    }
}
