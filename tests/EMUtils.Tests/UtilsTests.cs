/*
 * Tests the library's small helpers: value clamping, the perpendicularity angle, settings saved as
 * XML, saving and pruning cutting files, a text writer, local address checks, network adapter
 * ordering and the logger. Tests that write under Application.StartupPath restore the values they
 * change in finally blocks, while the rest use private folders from NewTempDir.
 */
using EMLoggerOp;
using EMUtils;
using GarraVel.NetWorkManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

// FileOpBase's settings and ChuizhiduPara.paraInst are static: one collection, so no two tests run at once.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace EMUtils.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// A GUID-named folder under the temp path gives each call an empty folder no other test
        /// shares; the folders are not removed afterwards.
        /// </summary>
        internal static string NewTempDir()
        {
            string strDir = Path.Combine(Path.GetTempPath(), "EMUtilsTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            return strDir;
        }

        internal static string[] Names(string strDir)
        {
            // Lists file names only, without subfolders, in ordinal order, so uppercase names sort
            // before lowercase ones. For example "TempError2_new.nc" comes before "new.nc", and
            // the expected arrays are written in that order.
            return Directory.GetFiles(strDir).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ClampsValuesAtAndPastTheirEdges()
        {
            // Out-of-range values snap to the nearest bound (9 becomes 5, 32768 becomes 32767, -1
            // becomes 0 for the UInt16 limit), while values exactly at a bound pass through
            // unchanged.
            Assert.Equal(5, UtilFunctions.LimitToRange(9, 0, 5));
            Assert.Equal(0, UtilFunctions.LimitToRange(-1, 0, 5));
            Assert.Equal(3.5, UtilFunctions.LimitToRange(3.5, 0.0, 5.0));
            Assert.Equal(32767, UtilFunctions.LimitToInt16(32768));
            Assert.Equal(-32768, UtilFunctions.LimitToInt16(-32769));
            Assert.Equal(-32768, UtilFunctions.LimitToInt16(-32768));
            Assert.Equal(65535, UtilFunctions.LimitToUInt16(65536));
            Assert.Equal(0, UtilFunctions.LimitToUInt16(-1));
            Assert.Equal(65535, UtilFunctions.LimitToUInt16(65535));
        }

        [Fact]
        public void PerpendicularityAngleFollowsTheDiagonals()
        {
            // A default-constructed ChuizhiduPara gives an angle of 0.
            Assert.Equal(0, new ChuizhiduPara().GetAngle());
            // Sides of 100 at 91 and 89 degrees give these diagonals and a skew of 1 degree.
            ChuizhiduPara skewed = new ChuizhiduPara { L1 = 200 * Math.Sin(45.5 * Math.PI / 180), L2 = 200 * Math.Sin(44.5 * Math.PI / 180) };
            Assert.Equal(1.0, skewed.GetAngle());
            // A zero AC and a negative AB each make GetAngle return 0 instead of a skew.
            skewed.AC = 0;
            Assert.Equal(0, skewed.GetAngle());
            Assert.Equal(0, new ChuizhiduPara { AB = -1 }.GetAngle());
        }

        [Fact]
        public void PerpendicularitySettingsAreWrittenAndReadBack()
        {
            // This is the file Write2File saves paraInst to. The static instance is saved first
            // and written back in the finally block, so both the file and paraInst end up as they
            // were before the test.
            string strPath = Path.Combine(Application.StartupPath, "MachineConfigParamters", "ChuizhiduParaSetting.xml");
            ChuizhiduPara saved = ChuizhiduPara.paraInst;
            try
            {
                ChuizhiduPara.paraInst = new ChuizhiduPara { L1 = 142.5, Enable = true };
                ChuizhiduPara.Write2File();
                // Reading the file back with EMXMLConfig directly, rather than through paraInst,
                // checks what actually reached the disk.
                ChuizhiduPara read = EMXMLConfig.ReadXMLFile<ChuizhiduPara>(strPath);
                Assert.Equal(142.5, read.L1);
                Assert.True(read.Enable);
            }
            finally
            {
                ChuizhiduPara.paraInst = saved;
                ChuizhiduPara.Write2File();
            }
        }

        [Fact]
        public void GasValveSettingIsSavedAndCorruptFileGivesDefaults()
        {
            // The constructor loads MachineConfigParamters/AirO2N2ValveSetting.xml under the given
            // folder. The test expects the setting to start as false and puts it back to false in
            // the finally block.
            AirO2N2ValveSettingPara para = new AirO2N2ValveSettingPara(Application.StartupPath);
            Assert.False(para.Settings.bCloseGasPowerAfterProgramEnd);
            try
            {
                para.Settings.bCloseGasPowerAfterProgramEnd = true;
                para.Write2File();
                Assert.True(new AirO2N2ValveSettingPara(Application.StartupPath).Settings.bCloseGasPowerAfterProgramEnd);
            }
            finally
            {
                para.Settings.bCloseGasPowerAfterProgramEnd = false;
                para.Write2File();
            }

            string strDir = NewTempDir();
            Directory.CreateDirectory(Path.Combine(strDir, "MachineConfigParamters"));
            // Truncated XML must not reach the caller: the constructor is expected to still give
            // non-null Settings with default values.
            File.WriteAllText(Path.Combine(strDir, "MachineConfigParamters", "AirO2N2ValveSetting.xml"), "<AirO2N2ValveSetting><bClose");
            AirO2N2ValveSettingPara corrupt = new AirO2N2ValveSettingPara(strDir);
            Assert.NotNull(corrupt.Settings);
            Assert.False(corrupt.Settings.bCloseGasPowerAfterProgramEnd);
        }

        [Fact]
        public void CncErrorCopiesNcAndNspIntoTemp()
        {
            string strDir = NewTempDir();
            string strNc = Path.Combine(strDir, "part.nc");
            string strNsp = Path.Combine(strDir, "part.nsp");
            File.WriteAllText(strNc, "G0");
            File.WriteAllText(strNsp, "nsp");
            string strTemp = Path.Combine(Application.StartupPath, "Temp");
            // Temp under the startup path is not cleared, so a random id from 100000 to 999999
            // keeps this run's TempError files apart from earlier runs.
            int nId = new Random().Next(100000, 999999);

            EMSaveCuttingFile.SaveCuttingFileForCncError(nId, strNc, strNsp);
            // Copies are expected to be named "TempError" plus the id plus an underscore, and to
            // keep the source file's extension.
            string[] saved = Directory.GetFiles(strTemp, "TempError" + nId + "_*").Select(Path.GetExtension).OrderBy(s => s).ToArray();
            Assert.Equal(new[] { ".nc", ".nsp" }, saved);

            // A missing nsp file is skipped, while the nc file is still copied.
            EMSaveCuttingFile.SaveCuttingFileForCncError(nId + 1, strNc, Path.Combine(strDir, "missing.nsp"));
            saved = Directory.GetFiles(strTemp, "TempError" + (nId + 1) + "_*").Select(Path.GetExtension).ToArray();
            Assert.Equal(new[] { ".nc" }, saved);
        }

        [Fact]
        public void OldCuttingFilesAreDeleted()
        {
            string strDir = NewTempDir();
            // Eight days is past the seven-day limit.
            DateTime dtOld = DateTime.Now.AddDays(-8);
            string[] names = { "old.nc", "new.nc", "old.nsp", "TempError1_old.nc", "TempError2_new.nc" };
            foreach (string name in names)
            {
                string strFile = Path.Combine(strDir, name);
                File.WriteAllText(strFile, "G0");
                if (name.Contains("old"))
                {
                    // Both the access time and the write time are moved back, so the file counts
                    // as old whichever of the two the delete reads.
                    File.SetLastAccessTime(strFile, dtOld);
                    File.SetLastWriteTime(strFile, dtOld);
                }
            }
            EMSaveCuttingFile.Delete7Daysfiles(strDir);
            // old.nc and TempError1_old.nc are gone, but old.nsp remains, so Delete7Daysfiles only
            // removes old .nc files, with or without the TempError prefix.
            Assert.Equal(new[] { "TempError2_new.nc", "new.nc", "old.nsp" }, Names(strDir));

            File.WriteAllText(Path.Combine(strDir, "TempError3_old.nsp"), "nsp");
            File.SetLastWriteTime(Path.Combine(strDir, "TempError3_old.nsp"), dtOld);
            // Only the old TempError .nsp file is expected to go; the names left match the list
            // before it was added.
            EMSaveCuttingFile.Delete7DaysTempErrorfiles(strDir);
            Assert.Equal(new[] { "TempError2_new.nc", "new.nc", "old.nsp" }, Names(strDir));
        }

        [Fact]
        public void FileStreamWriterPutsTextOnDiskAtClose()
        {
            string strFile = Path.Combine(NewTempDir(), "out.txt");
            // UTF-16 makes the umlaut round-trip exactly. The text must be on disk once Close
            // returns, and a Dispose after Close must neither throw nor change the file.
            EMFileStreamWriter writer = new EMFileStreamWriter(strFile, Encoding.Unicode);
            writer.Write("Länge ");
            writer.WriteLine("100");
            writer.Close();
            Assert.Equal("Länge 100" + Environment.NewLine, File.ReadAllText(strFile, Encoding.Unicode));
            writer.Dispose();
            Assert.Equal("Länge 100" + Environment.NewLine, File.ReadAllText(strFile, Encoding.Unicode));
        }

        [Fact]
        public void LocalAddressIsCheckedAgainstPluggedAdapters()
        {
            NetworkManagement net = new NetworkManagement();
            Assert.Equal(3232236289UL, net.IP2ulong("192.168.3.1"));
            Assert.Equal(0UL, net.IP2ulong("192.168.3.256"));

            // Needs an Ethernet adapter that is up and has an IPv4 address; First throws if there
            // is none. That address must pass the check, while loopback and a non-address string
            // must fail.
            string strLocalIP = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet && n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();
            Assert.True(net.IsBindLocalIPValid(strLocalIP));
            Assert.False(net.IsBindLocalIPValid("127.0.0.1"));
            Assert.False(net.IsBindLocalIPValid("no address"));
            Assert.Contains(MacIPAddreesOp.GetOnLineMacIPAddressList(), info => info._strIP == strLocalIP);
        }

        [Fact]
        public void MacInfoSortsNullThenVirtualWirelessWired()
        {
            List<MacInfo> lst = new List<MacInfo> { new MacInfo(MacType.WiredCard, "a"), null, new MacInfo(MacType.VirtualCard, "b"), new MacInfo(MacType.WirelessCard, "c") };
            // CompaerMacInfo puts null first, then orders virtual, wireless and wired adapters.
            lst.Sort(new CompaerMacInfo());
            Assert.Null(lst[0]);
            Assert.Equal(new[] { MacType.VirtualCard, MacType.WirelessCard, MacType.WiredCard }, lst.Skip(1).Select(i => i._macType).ToArray());
        }

        [Fact]
        public void ExceptionWithDebugFlagIsLoggedTwice()
        {
            // The GUID makes this message unique, so it can be found in the day's shared log
            // files. With the debug flag set, it must appear in both the Exception and Debug files
            // for today.
            string strMsg = "transfer broke " + Guid.NewGuid();
            EMLogger.LogException(strMsg, true);
            string strDate = DateTime.Now.ToString("yyyyMMdd");
            Assert.Contains(strMsg, File.ReadAllText(Path.Combine(Application.StartupPath, "Log", "Exception_" + strDate + ".txt")));
            Assert.Contains(strMsg, File.ReadAllText(Path.Combine(Application.StartupPath, "Log", "Debug_" + strDate + ".txt")));
        }
    }
}
