/*
 * Builds a throwaway folder tree for each test, runs the built RemoveAPP inside it, and offers
 * helpers to read back what is left. The constructor fills the tree under Root. Run points the
 * program at parts of that tree through environment variables and the working directory. Names and
 * Log inspect the results, and Dispose deletes the whole tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RemoveAPP.Tests {
    /// <summary>
    /// A scratch machine: install/RemoveAPP to run from, with install/DCHU beside it, a driver
    /// store with a second package and both devices, an app store with a GARNELIA, a BELDATRO and
    /// two other packages, and the OutLog event log.
    /// </summary>
    sealed class InstallFolder : IDisposable {
        static readonly string Repo = FindRepo(AppContext.BaseDirectory);
        /// <summary>
        /// The build configuration comes from the test output path: for .../bin/Debug/net10.0/ the
        /// trailing separator is trimmed, the parent is .../bin/Debug, and its last name is Debug,
        /// which Run uses to find the program's own build output.
        /// </summary>
        static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)));

        /// <summary>
        /// Field initializers run before the constructor body, so Root already exists when At is
        /// first used.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("removeapp-").FullName;

        public InstallFolder() {
            Directory.CreateDirectory(At("install/RemoveAPP"));
            Directory.CreateDirectory(At("install/DCHU/Fan"));
            File.WriteAllText(At("install/DCHU/Fan/Fan.bat"), "");
            Directory.CreateDirectory(At("drivers"));
            File.WriteAllText(At("drivers/oem3.inf"), "Audio Devices Inc.\n");
            // One device ID per line; the tests check which of these lines remain after a run.
            File.WriteAllText(At("drivers/devices"), "ACPI\\CLV0002\\1\nPCI\\VEN_8086&DEV_A0E0\n");
            Directory.CreateDirectory(At("appx/installed/GARNELIA.Center_1.0.0.0_x64__abc"));
            Directory.CreateDirectory(At("appx/installed/Other.Photos_1.0.0.0_x64__def"));
            Directory.CreateDirectory(At("appx/provisioned/BELDATRO.Center_1.0.0.0_neutral__abc"));
            Directory.CreateDirectory(At("appx/provisioned/Other.Store_1.0.0.0_neutral__def"));
            Directory.CreateDirectory(At("events/OutLog"));
        }

        public string At(string relative) {
            return Path.Combine(Root, relative);
        }

        public string[] Names(string folder) {
            // Only the last path part of each file or folder is kept, and the sort is ordinal, so
            // comparisons with expected arrays do not depend on enumeration order.
            string[] names = Array.ConvertAll(Directory.GetFileSystemEntries(At(folder)), Path.GetFileName);
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        public string Log() {
            // Throws if no entry was ever written, so a test that expects no log checks
            // File.Exists instead.
            return File.ReadAllText(At("events/OutLog/entries.log"));
        }

        /// <summary>Starts the built RemoveAPP from install/RemoveAPP with the stand-ins in front.</summary>
        public void Run() {
            string program = Path.Combine(Repo, "RemoveAPP", "bin", Configuration, "net10.0", "RemoveAPP");
            var start = new ProcessStartInfo(program) {
                WorkingDirectory = At("install/RemoveAPP"),
                RedirectStandardOutput = true,
            };
            // The stubs/bin folder is put first so its tools are found before any of the same name
            // later on the PATH; the colon is the Unix PATH separator.
            start.Environment["PATH"] = Path.Combine(Repo, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            start.Environment["PSModulePath"] = Path.Combine(Repo, "stubs", "Modules");
            start.Environment["PNPUTIL_STORE"] = At("drivers");
            start.Environment["APPX_STORE"] = At("appx");
            start.Environment["EVENTLOG_DIR"] = At("events");
            using (Process process = Process.Start(start)) {
                // Output is drained before waiting so a full pipe buffer cannot block the child; a
                // nonzero exit code fails the test.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose() {
            Directory.Delete(Root, true);
        }

        static string FindRepo(string folder) {
            // Walks up from the test binaries until a folder holds a RemoveAPP folder, and takes
            // that folder as the repository root.
            while (!Directory.Exists(Path.Combine(folder, "RemoveAPP"))) {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }
    }
}
