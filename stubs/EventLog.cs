// Stand-in for System.Diagnostics.EventLog, which .NET has only on Windows; RemoveAPP compiles it
// when built elsewhere. A log is a folder under the folder named by EVENTLOG_DIR, and each entry
// is one line "Source: message" in that folder's entries.log.
using System.IO;

namespace System.Diagnostics {
    public class EventLog : IDisposable {
        public string Source { get; set; }
        public string Log { get; set; }

        public static bool Exists(string logName) {
            string root = Environment.GetEnvironmentVariable("EVENTLOG_DIR");
            return root != null && Directory.Exists(Path.Combine(root, logName));
        }

        public void WriteEntry(string message) {
            string root = Environment.GetEnvironmentVariable("EVENTLOG_DIR");
            File.AppendAllText(Path.Combine(root, Log, "entries.log"), Source + ": " + message + Environment.NewLine);
        }

        // Each entry is appended and closed at once, so there is no handle to release.
        public void Dispose() {
        }
    }
}
