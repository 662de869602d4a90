/*
 * Removes a device driver and app packages. Main first runs Delete_CLV0002, which lists driver
 * packages with pnputil into a text file and takes the published oem*.inf name from the line
 * before the first line mentioning CLV. If that name matches oemN.inf, it removes the device,
 * force-deletes the driver package and rescans devices; it then deletes the text file and a DCHU
 * folder. Main then runs two PowerShell scripts that remove installed and provisioned appx
 * packages. Progress goes to the OutLog event log through WriteDbgLog2Outlog.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace RemoveAPP {
    class Program {
        static void Main(string[] args) {
            Console.WriteLine("Uninstall Control center 3.0 ALL APP");
            //Delete CLV0002
            Delete_CLV0002();

            // Both scripts are queued on one PowerShell instance and run in a single Invoke; any
            // string output is echoed to the console.
            using (System.Management.Automation.PowerShell ps = System.Management.Automation.PowerShell.Create()) {
                ps.AddScript("get-appxpackage GARNELIA* | Remove-AppxPackage");
                ps.AddScript("Get-Appxprovisionedpackage -online | where-object {$_.packagename -like 'BELDATRO*'} | Remove-Appxprovisionedpackage -online");
                foreach (var item in ps.Invoke<string>()) {
                    Console.WriteLine(item);
                }
            }
        }

        public static void Delete_CLV0002() {
            string oem_clv = "";
            try {
                using Process cmd = new Process();
                cmd.StartInfo.CreateNoWindow = true;
                cmd.StartInfo.RedirectStandardOutput = true;
                cmd.StartInfo.UseShellExecute = false;
                cmd.StartInfo.FileName = "powershell.exe";
                // PowerShell redirects the listing into oemInf.txt in the working directory, and
                // the code reads that file back after waiting.
                cmd.StartInfo.Arguments = "pnputil -e > .\\oemInf.txt";
                cmd.Start();
                cmd.WaitForExit(3000);
                WriteDbgLog2Outlog("enum OEM driver to oem.txt");
                // WaitForExit(3000) returns after at most three seconds whether or not the process
                // has exited, so this sleep gives more time for the file to be written.
                System.Threading.Thread.Sleep(4000);
                string[] oem_inf = System.IO.File.ReadAllLines(@".\oemInf.txt");
                int idx = 0;
                foreach (string l in oem_inf) {
                    if (l.Contains("CLV")) {
                        // The match's previous line is taken as the published name; for example
                        // "Published name : oem12.inf" splits on ':' and trims to "oem12.inf".
                        oem_clv = oem_inf[idx - 1];
                        oem_clv = oem_clv.Split(':')[1].Trim();
                        WriteDbgLog2Outlog("CLV0002 oem inf: " + oem_clv);
                        break;
                    }
                    idx++;
                }

                // Anything but a name like oem12.inf is cleared, so only that form reaches the
                // pnputil -d argument.
                if (!Regex.IsMatch(oem_clv, @"^oem\d+\.inf$", RegexOptions.IgnoreCase)) {
                    oem_clv = "";
                }

                if (oem_clv.Length == 0) {
                    WriteDbgLog2Outlog("CLV0002 oem inf not found");
                } else {

                    // The same Process object is reused; each Start launches a new powershell.exe
                    // with the updated arguments.
                    cmd.StartInfo.FileName = "powershell.exe";
                    cmd.StartInfo.Arguments = "pnputil /remove-device \"ACPI\\CLV0002\\1\"";
                    cmd.Start();
                    cmd.WaitForExit(1000);
                    WriteDbgLog2Outlog("Remove CLV0002 Device");
                    System.Threading.Thread.Sleep(2000);

                    cmd.StartInfo.FileName = "powershell.exe";
                    cmd.StartInfo.Arguments = "pnputil -f -d " + oem_clv;
                    cmd.Start();
                    cmd.WaitForExit(1000);
                    WriteDbgLog2Outlog("Remove CLV0002 Device");
                    System.Threading.Thread.Sleep(2000);

                    cmd.StartInfo.FileName = "powershell.exe";
                    cmd.StartInfo.Arguments = "pnputil /scan-devices";
                    cmd.Start();
                    cmd.WaitForExit(1000);
                    WriteDbgLog2Outlog("Rescan Devices");
                    System.Threading.Thread.Sleep(2000);
                }
                cmd.StartInfo.FileName = "powershell.exe";
                cmd.StartInfo.Arguments = "Remove-Item -Path .\\oemInf.txt";
                cmd.Start();
                cmd.WaitForExit(1000);
                WriteDbgLog2Outlog("Delete oem.txt.");
                System.Threading.Thread.Sleep(2000);

                cmd.StartInfo.FileName = "powershell.exe";
                // Runs whether or not a driver was found, removing DCHU from the parent of the
                // working directory.
                cmd.StartInfo.Arguments = "Remove-Item  -Recurse \"..\\DCHU\"";
                cmd.Start();
                cmd.WaitForExit(1000);
                WriteDbgLog2Outlog("Delete DCHU, Done");
                System.Threading.Thread.Sleep(2000);
            } catch (Exception ex) {
                WriteDbgLog2Outlog("Error, Msg=" + ex.Message);
                return;
            }
        }
        /// <summary>Write to OutLog</summary>
        public static bool WriteDbgLog2Outlog(String log) {
            // Nothing is written and false is returned unless both logs exist; callers ignore the
            // result.
            if (!EventLog.Exists("OutLog")
                 || !EventLog.Exists("PowerBiosServerLog")) {
                return false;
            }
            using EventLog out_log = new EventLog();
            out_log.Source = "PowerBIOSServer_Out";
            out_log.Log = "OutLog";
            out_log.WriteEntry(log);
            return true;
        }
    }
}
