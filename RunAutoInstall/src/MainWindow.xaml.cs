/*
 * Runs once at startup as an install sequence and ends the process before the window is shown. It
 * reads a feature-flag word from firmware through DCHU and turns its bits into a ten-slot 0/1
 * list. It then finds every .bat file under the working folder and runs the FnKey script, followed
 * by the script of each enabled slot, waiting for each to finish. Finally it re-registers matching
 * app packages, creates an empty ini file when slot 6 is set, and logs each step to the event log.
 * Init_WMI must fill the slots, and filePaths must be set, before any script lookup.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Windows.System;
using System.Collections;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows;
using System.Management.Automation;

namespace RunAutoInstall
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set once by the constructor to every .bat path found recursively under the working
        /// directory; GetBatchPath searches it.
        /// </summary>
        static string[] filePaths = null;
        /// <summary>
        /// Holds boxed ints 0 or 1, where index i matches GetAppName(i); each GetWMIFlag call with
        /// command 0x10 appends exactly ten entries.
        /// </summary>
        static ArrayList SupportArray = new ArrayList();

        [DllImport("GetProductdll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProductID_PCI();
        public MainWindow()
        {
            InitializeComponent();
            //Version
            var version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            WriteDbgLog2Outlog("RunAutoInstall Version=" + version);

            // Only the four listed IDs get the registry value; any other ID is just logged in hex.
            int productID = GetProductID_PCI();
            switch (productID)
            {
                case 0x7A11:
                case 0x7A14:
                case 0x7A21:
                case 0x7A24:
                    SetPG_DISABLED();
                    break;
                default:
                    WriteDbgLog2Outlog("ProductID=0x" + productID.ToString("X"));
                    break;
            }
            int wmi70 = 0;
            DCHU.GetDCHU_Data(70, ref wmi70);

            Init_WMI();

            // The search root is the working directory, not the exe's folder, so the scripts must
            // sit below wherever the process is started.
            filePaths = System.IO.Directory.GetFiles(@".\", "*.bat", System.IO.SearchOption.AllDirectories);

            LaunchFile(GetBatchPath("FnKey"));
            Thread.Sleep(2000);
            // Equals(1) compares against a boxed int, so only slots holding exactly 1 launch a
            // script; each launch blocks until the script exits, then pauses 2 s.
            for (int i = 0; i < SupportArray.Count; i++)
            {
                if (SupportArray[i].Equals(1))
                {
                    LaunchFile(GetBatchPath(GetAppName(i)));
                    Thread.Sleep(2000);
                }
            }
            UWPs_Ready();
            // Index 6 exists because both Init_WMI paths make one GetWMIFlag(0x10) call, which
            // appends all ten slots; slot 6 comes from bit 6 (64) of the flag word.
            if (SupportArray[6].Equals(1))
            {
                WriteDbgLog2Outlog("Create XTU Ini File.");
                CreateXTUIniFile();
            }
            WriteDbgLog2Outlog("Install UWP App Done");

            Thread.Sleep(3000);
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// Slot 0 is 1 for any nonzero word, slot 1 follows bit 1, and slots 2 and 3 are always 0.
        /// Slot 4 depends on bits 3 or 4 and the keyboard type, and slots 5 to 9 follow bits 5 to
        /// 9. Example: 0x61 (bits 0, 5, 6) gives 1,0,0,0,0,1,1,0,0,0. Any command other than 0x10
        /// adds nothing.
        /// </summary>
        static void GetWMIFlag(int command, int WMI_Data)
        {
            if (command != 0x10)
            {
                return;
            }

            if ((WMI_Data != 0) || ((WMI_Data & 1) == 1))
                SupportArray.Add(1);
            else
                SupportArray.Add(0);

            if ((WMI_Data & 2) == 2)
                SupportArray.Add(1);
            else
                SupportArray.Add(0);

            SupportArray.Add(0);

            if (((WMI_Data & 8) == 8) || ((WMI_Data & 16) == 16))
            {
                // Keyboard types 0 and 4 leave slot 4 at 0; any other low-nibble value enables it.
                int KBType = GetWmi13andReturnKBType();
                if (KBType == 0 || KBType == 4)
                {
                    SupportArray.Add(0);
                    SupportArray.Add(0);
                }
                else
                {
                    SupportArray.Add(0);
                    SupportArray.Add(1);
                }
            }
            else
            {
                SupportArray.Add(0);
                SupportArray.Add(0);
            }

            if ((WMI_Data & 32) == 32)
                SupportArray.Add(1);
            else
                SupportArray.Add(0);

            if ((WMI_Data & 64) == 64)
                SupportArray.Add(1);
            else
                SupportArray.Add(0);
            if ((WMI_Data & 128) == 128)
                SupportArray.Add(1);
            else
                SupportArray.Add(0);
            if ((WMI_Data & 256) == 256)
                SupportArray.Add(1);
            else
                SupportArray.Add(0);
            if ((WMI_Data & 512) == 512)
                SupportArray.Add(1);
            else
                SupportArray.Add(0);

            // The raw word is stored as four bytes at offset 0xFC of settings page 0, in the
            // machine's byte order as BitConverter produces it.
            byte[] dData = BitConverter.GetBytes(WMI_Data);
            DCHU.WriteAppSettings(0, 0xFC, 4, dData);
        }
        static void CreateXTUIniFile()
        {
            string _folderPath = @"C:\ComboKey";
            string _fileName = "XTU.ini";
            string _filePath = _folderPath + "\\" + _fileName;
            // Creates the folder and an empty file only when the file is missing; an existing file
            // is left untouched.
            bool exists = System.IO.File.Exists(_filePath);
            if (!exists)
            {
                DirectoryInfo di = new DirectoryInfo(_folderPath);
                if (!di.Exists)
                {
                    Directory.CreateDirectory(_folderPath);
                }
                File.Create(_filePath).Dispose();
            }
        }

        /// <summary>
        /// Runs the file hidden and waits for it to end. A missing path, including the empty string
        /// GetBatchPath returns on no match, is logged and skipped, and start failures are logged,
        /// not thrown.
        /// </summary>
        public static void LaunchFile(String file, string arguments = null)
        {
            Process p = new Process();
            try
            {
                WriteDbgLog2Outlog("Launch " + file + " start.");
                if (!System.IO.File.Exists(file))
                {
                    WriteDbgLog2Outlog("CopyFile Not Exist, file: " + file);
                    return;
                }
                
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.FileName = file;
                if (arguments != null) p.StartInfo.Arguments = arguments;
                p.Start();
                // Both pipes are read as the script writes, so a script with a lot of output can't
                // block on a full pipe.
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.WaitForExit();

            }
            catch (Exception ex)
            {
                WriteDbgLog2Outlog("The process failed: " + ex.ToString());
            }
            finally
            {
                // p is assigned before the try, so the process object is closed on every path,
                // including the early return.
                if (p != null)
                {
                    p.Close();
                }
            }
        }
        /// <summary>
        /// Matches by substring over all paths; the last match wins, and "" is returned when
        /// nothing matches.
        /// </summary>
        public static string GetBatchPath(string appName)
        {
            string path = "";
            for (int i = 0; i < filePaths.Length; i++)
            {
                if (filePaths[i].Contains(appName))
                {
                    path = filePaths[i];
                }
            }
            return path;
        }


        /// <summary>
        /// The launch is not awaited, so this returns before the target starts.
        /// </summary>
        public static void LaunchFNKey()
        {
            var ret = new Uri("clevofnkey:");
            var options = new LauncherOptions();
            options.IgnoreAppUriHandlers = true;
            Launcher.LaunchUriAsync(ret, options);
        }
        /// <summary>
        /// Indexes 3 and 4 both map to "Keyboard", so either slot runs the same matched script;
        /// other indexes get a placeholder name.
        /// </summary>
        public static string GetAppName(int arrayPosition)
        {
            string appName = "";
            switch (arrayPosition)
            {
                case 0:
                    appName = "CC3.0";
                    break;
                case 1:
                    appName = "Flexikey";
                    break;
                case 2:
                    appName = "FlexiAccess";
                    break;
                case 3:
                    appName = "Keyboard";
                    break;
                case 4:
                    appName = "Keyboard";
                    break;
                case 5:
                    appName = "GPU";
                    break;
                case 6:
                    appName = "CPU";
                    break;
                case 7:
                    appName = "Fan";
                    break;
                case 8:
                    appName = "EnergySave";
                    break;
                case 9:
                    appName = "BatteryUtility";
                    break;
                default:
                    appName = "Error arrayPosition";
                    break;

            }
            return appName;
        }

        /// <summary>
        /// Opens the registry view that matches the OS bitness. Any failure is swallowed, including
        /// a missing key (OpenSubKey returns null) or a denied write.
        /// </summary>
        public static void SetPG_DISABLED()
        {

            RegistryKey keyHKLM;

            if (Environment.Is64BitOperatingSystem)
            {
                keyHKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                keyHKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }

            try
            {
                RegistryKey rkMeiValue = keyHKLM.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\MEIx64\" + "Parameters", true);
                rkMeiValue.SetValue("PG_DISABLED", 1, RegistryValueKind.DWord);
                keyHKLM.Close();
                rkMeiValue.Close();
            }
            catch
            {

            }
        }

        public static void InstallCC30FromPowerShell()
        {
            using (PowerShell PowerShellInstance = PowerShell.Create())
            {
                System.Console.WriteLine("add-appxpackage CC3.0\\CC30.appxbundle");
                PowerShellInstance.AddScript(@"add-appxpackage CC3.0\CC30.appxbundle");
                PowerShellInstance.Invoke();
                PSDataCollection<ErrorRecord> errors = PowerShellInstance.Streams.Error;
                if (errors != null && errors.Count > 0)
                {
                    foreach (ErrorRecord error in errors)
                    {
                        System.Console.WriteLine("InstallCC30FromPowerShell, Error: {0}", error.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 when bit 23 of command 122's value is set, otherwise 0; 0x00800000 gives 1.
        /// </summary>
        private static int GetWmi122Bit23()
        {
            int s32Data = 0;
            DCHU.GetDCHU_Data(122, ref s32Data);
            if ((s32Data & 1 << 23) == 1 << 23)
                return 1;
            return 0;
        }
        /// <summary>
        /// AddCommand with a Path parameter passes the file as a value, so it is not parsed as
        /// script text the way the bundle path above is.
        /// </summary>
        public static void InstallAppxFromPowerShell(string file)
        {
            using (PowerShell PowerShellInstance = PowerShell.Create())
            {
                System.Console.WriteLine("add-appxpackage " + file);
                PowerShellInstance.AddCommand("Add-AppxPackage").AddParameter("Path", file);
                PowerShellInstance.Invoke();
                PSDataCollection<ErrorRecord> errors = PowerShellInstance.Streams.Error;
                if (errors != null && errors.Count > 0)
                {
                    foreach (ErrorRecord error in errors)
                    {
                        System.Console.WriteLine("InstallAppxFromPowerShell, Error: {0}", error.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Re-registers, for all users, each installed package whose name matches the wildcard,
        /// using the manifest in its install folder; errors are not read.
        /// </summary>
        public static void UWPs_Ready()
        {
            using PowerShell PowerShellInstance = PowerShell.Create();
            string cmd = "Get-AppxPackage -AllUsers *CLEVOCO* | Foreach {Add-AppxPackage -DisableDevelopmentMode -Register \"$($_.InstallLocation)\\AppxManifest.xml\"}";
            PowerShellInstance.AddScript(cmd);
            PowerShellInstance.Invoke();
            WriteDbgLog2Outlog("UWP Ready Finish!");
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Writes nothing and returns false unless both event logs already exist.
        /// </summary>
        public static bool WriteDbgLog2Outlog(String log)
        {
            if (!EventLog.Exists("OutLog") || !EventLog.Exists("PowerBiosServerLog"))
                return false;

            using EventLog evLog = new EventLog();
            evLog.Source = "PowerBIOSServer_Out";
            evLog.Log = "OutLog";
            evLog.WriteEntry(log);
            return true;
        }
        /// <summary>
        /// Sends command 4 with first byte 8, then reads a version from response bytes 0 and 1 as a
        /// big-endian pair. Bytes 01 00 give 0x100 and select the v1 layout; any other value falls
        /// back to v0.
        /// </summary>
        public static void Init_WMI()
        {
            byte[] aBuffer = new byte[256];
            byte[] oBuffer = new byte[256];

            aBuffer[0] = 8;
            DCHU.SetWMIPackageEx(4, aBuffer, ref oBuffer);

            switch (oBuffer[0] << 8 | oBuffer[1])
            {
                case 0:
                    BIOSSpecialFeature_v0_0(oBuffer);
                    break;
                case 0x100:
                    BIOSSpecialFeature_v1_0(oBuffer);
                    break;
                default:
                    BIOSSpecialFeature_v0_0(oBuffer);
                    break;
            }
        }

        /// <summary>
        /// Queries command 0x10 directly for the flag word; the passed buffer is not read.
        /// </summary>
        private static void BIOSSpecialFeature_v0_0(byte[] oBuffer)
        {
            int wmi16 = DCHU.GetWMI(0x10);
            GetWMIFlag(0x10, wmi16);
        }

        /// <summary>
        /// Bytes 6 to 9 form one command number (little-endian), bytes 10 and 11 another, and bytes
        /// 13 and 14 the flag word; byte 12 is skipped. The 0x7a and 0x60 calls still run their
        /// queries, but GetWMIFlag ignores them.
        /// </summary>
        private static void BIOSSpecialFeature_v1_0(byte[] oBuffer)
        {
            int WMI_122 = oBuffer[9] << 24 | oBuffer[8] << 16 | oBuffer[7] << 8 | oBuffer[6];
            int WMI_96 = oBuffer[11] << 8 | oBuffer[10];
            int WMI_16 = oBuffer[14] << 8 | oBuffer[13];

            int wmiData = DCHU.GetWMI(WMI_122);
            GetWMIFlag(0x7a, wmiData);
            GetWMIFlag(0x10, WMI_16);
            wmiData = DCHU.GetWMI(WMI_96);
            GetWMIFlag(0x60, wmiData);
        }
        //for keyboard, get bit0~3(Garnelia-MB0,BLC,MB1, Singlecolor) from WMI 13
        private static int GetWmi13andReturnKBType()
        {
            // The type is the low nibble of byte 15 of the returned buffer, so it ranges from 0 to
            // 15.
            byte[] rBuffer = new byte[256];
            DCHU.GetDCHU_Data(13, ref rBuffer[0]);
            return rBuffer[15] & 0x0F;
        }
    }
}
