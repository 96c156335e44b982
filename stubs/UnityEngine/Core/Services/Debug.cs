// Stand-in for UnityEngine's Debug and LogType (logging to standard output, raising Application.logMessageReceived),
// written from the game's callers.
using System;
using System.Diagnostics;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object s_lock = new object();
        [ThreadStatic] static int s_depth;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is ignored here; Unity uses it to point at the object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, Format(format, args));
        public static void LogException(Exception exception) => WriteException(exception);
        public static void LogException(Exception exception, Object context) => WriteException(exception);
        /// <summary>
        /// This does nothing here; Unity pauses the editor.
        /// </summary>
        public static void Break() { }

        static string Format(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(format, args);

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Plain logs get no stack trace here, unlike Unity, which captures one for them by
            // default.
            string stack = type == LogType.Log ? "" : CaptureStack();
            Emit(type, text, stack, text);
        }

        static void WriteException(Exception e)
        {
            if (e == null) { Write(LogType.Exception, "Null exception"); return; }
            string text = e.GetType().Name + ": " + e.Message;
            string stack = e.StackTrace ?? "";
            string line = text;
            string[] frames = stack.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < frames.Length && i < 3; i++) line += (i == 0 ? " [" : " < ") + frames[i].Trim();
            if (frames.Length > 0) line += "]";
            Emit(LogType.Exception, text, stack, line);
        }

        static void Emit(LogType type, string condition, string stack, string line)
        {
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Log ? "" : "Error: ";
            lock (s_lock) Console.Out.WriteLine(prefix + line);
            if (s_depth > 3) return;
            s_depth++;
            try { Application.RaiseLog(condition, stack, type); }
            catch (Exception e) { lock (s_lock) Console.Out.WriteLine("Error: exception in log callback: " + e.GetType().Name + ": " + e.Message); }
            finally { s_depth--; }
        }

        // Unity's stack format: "Type:Method(Args)", one frame a line, the logging frames left out.
        static string CaptureStack()
        {
            var st = new StackTrace(2, false);
            var sb = new StringBuilder();
            foreach (var f in st.GetFrames())
            {
                var m = f.GetMethod();
                if (m == null || m.DeclaringType == typeof(Debug)) continue;
                sb.Append(m.DeclaringType != null ? m.DeclaringType.FullName : "?").Append(':').Append(m.Name).Append("()\n");
            }
            return sb.ToString();
        }
    }
}
