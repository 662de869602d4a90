/*
 * Each test builds a fresh InstallFolder, adds any extra driver package or log folder it needs,
 * runs RemoveAPP once, and then checks the driver store, the device list, the install folders, the
 * app store and the OutLog entries.
 */
using System.IO;
using Xunit;

namespace RemoveAPP.Tests {
    public class RemoveAppTests {
        [Fact]
        public void RemovesTheDeviceItsDriverDchuAndTheAppPackages() {
            using (var folder = new InstallFolder()) {
                // The CLV0002 package is published as oem12.inf, the oemN.inf form that the log
                // line below expects to be reported.
                File.WriteAllText(folder.At("drivers/oem12.inf"), "CLV0002 Hotkey Driver\n");
                // Entries are written only when this folder exists as well as OutLog; the last
                // test shows that without it there are none.
                Directory.CreateDirectory(folder.At("events/PowerBiosServerLog"));

                folder.Run();

                // oem12.inf is removed while oem3.inf stays, and only the ACPI CLV0002 device line
                // is dropped.
                Assert.Equal(new[] { "devices", "oem3.inf" }, folder.Names("drivers"));
                Assert.Equal(new[] { "PCI\\VEN_8086&DEV_A0E0" }, File.ReadAllLines(folder.At("drivers/devices")));
                // DCHU is deleted, while RemoveAPP's own folder stays but is left empty.
                Assert.Empty(folder.Names("install/RemoveAPP"));
                Assert.Equal(new[] { "RemoveAPP" }, folder.Names("install"));
                // Only the GARNELIA and BELDATRO packages are removed; the other two remain.
                Assert.Equal(new[] { "Other.Photos_1.0.0.0_x64__def" }, folder.Names("appx/installed"));
                Assert.Equal(new[] { "Other.Store_1.0.0.0_neutral__def" }, folder.Names("appx/provisioned"));
                Assert.Contains("PowerBIOSServer_Out: CLV0002 oem inf: oem12.inf", folder.Log());
                Assert.Contains("PowerBIOSServer_Out: Delete DCHU, Done", folder.Log());
            }
        }
    }

    public class RemoveAppErrorPathTests {
        // No CLV package at all, and one whose published name is not of the form oem12.inf.
        [Theory]
        [InlineData(null)]
        [InlineData("clv0002.inf")]
        public void LeavesTheDriverStoreWhenNoCLVPackageIsFound(string clvPackage) {
            using (var folder = new InstallFolder()) {
                if (clvPackage != null) {
                    File.WriteAllText(folder.At("drivers/" + clvPackage), "CLV0002 Hotkey Driver\n");
                }
                Directory.CreateDirectory(folder.At("events/PowerBiosServerLog"));
                // The store is recorded before the run, so one check covers both cases, with or
                // without the extra file.
                string[] store = folder.Names("drivers");

                folder.Run();

                Assert.Equal(store, folder.Names("drivers"));
                // Both device lines written by InstallFolder are still there.
                Assert.Equal(2, File.ReadAllLines(folder.At("drivers/devices")).Length);
                Assert.Contains("CLV0002 oem inf not found", folder.Log());
                // The install folder is still cleaned when no package is found.
                Assert.Empty(folder.Names("install/RemoveAPP"));
                Assert.Equal(new[] { "RemoveAPP" }, folder.Names("install"));
            }
        }

        [Fact]
        public void WritesNoLogUnlessBothLogsExistAndStillRemovesTheAppPackages() {
            using (var folder = new InstallFolder()) {
                folder.Run();

                // With no PowerBiosServerLog folder, OutLog never gets an entries.log file.
                Assert.False(File.Exists(folder.At("events/OutLog/entries.log")));
                Assert.Equal(new[] { "Other.Photos_1.0.0.0_x64__def" }, folder.Names("appx/installed"));
                Assert.Equal(new[] { "Other.Store_1.0.0.0_neutral__def" }, folder.Names("appx/provisioned"));
            }
        }
    }
}
