using EMParameter;
using EMUtils._02_FileOp;
using EMUtils._02_FileOp.Ext;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EMUtils.Tests
{
    /// <summary>
    /// Runs against the controller stand-in (stubs/controller.sh) on 127.0.0.1, whose folders are
    /// on this machine's disk.
    /// </summary>
    public class ControllerTests
    {
        const string Password = "galtero123";

        /// <summary>
        /// Writes four files with CRLF line endings into a fresh nc subfolder. The tests expect
        /// only a.nc and b.ngc to reach the controller, and to arrive with LF endings.
        /// </summary>
        static string MakeNcFolder()
        {
            string strDir = UtilsTests.NewTempDir();
            Directory.CreateDirectory(Path.Combine(strDir, "nc"));
            foreach (string name in new[] { "a.nc", "b.ngc", "c_templet.nc", "notes.txt" })
                File.WriteAllText(Path.Combine(strDir, "nc", name), "G0 X1\r\nG1 Y2\r\n");
            return strDir;
        }

        /// <summary>
        /// Deletes subfolders recursively and then files, but keeps strDir itself;
        /// Directory.GetDirectories throws if strDir does not exist.
        /// </summary>
        static void EmptyFolder(string strDir)
        {
            foreach (string strSub in Directory.GetDirectories(strDir))
                Directory.Delete(strSub, true);
            foreach (string strFile in Directory.GetFiles(strDir))
                File.Delete(strFile);
        }

        [Fact]
        public void SftpSendsAndFetchesNcFiles()
        {
            FileUpDownLoadOp.SetIPUserPsd("127.0.0.1", "galtero", Password, "", false);
            string strRemote = "/home/galtero/SolsaRex/nc_files";
            // Clearing the remote folder first keeps the later name lists exact; files left from
            // an earlier run, such as bk.nc or sub/d.nc, would otherwise appear in them.
            EmptyFolder(strRemote);
            string strDir = MakeNcFolder();

            // The second path is the local working folder for the send, kept inside this test's
            // own temp folder.
            Assert.True(FileUpDownLoadOp.Instance.PutSendNcDirectoryFilesToLinux(Path.Combine(strDir, "nc"), Path.Combine(strDir, "send")));
            Assert.Equal(new[] { "a.nc", "b.ngc" }, UtilsTests.Names(strRemote));
            Assert.Equal("G0 X1\nG1 Y2\n", File.ReadAllText(Path.Combine(strRemote, "a.nc")));

            // A file in a remote subfolder is expected to come back flattened, with d.nc landing
            // in back beside a.nc and b.ngc.
            Directory.CreateDirectory(Path.Combine(strRemote, "sub"));
            File.WriteAllText(Path.Combine(strRemote, "sub", "d.nc"), "G2");
            Directory.CreateDirectory(Path.Combine(strDir, "back"));
            Assert.True(FileUpDownLoadOp.Instance.GetLinuxDirectorFiles(Path.Combine(strDir, "back") + "/", strRemote));
            Assert.Equal(new[] { "a.nc", "b.ngc", "d.nc" }, UtilsTests.Names(Path.Combine(strDir, "back")));
            // A folder named a.nc in the target blocks writing that file, so the whole fetch must
            // report false.
            Directory.CreateDirectory(Path.Combine(strDir, "taken", "a.nc"));
            Assert.False(FileUpDownLoadOp.Instance.GetLinuxDirectorFiles(Path.Combine(strDir, "taken") + "/", strRemote));

            string strSrc = Path.Combine(strDir, "nc", "a.nc");
            // The sent copy gets LF endings while the local source keeps its CRLF text, as the
            // next two asserts check.
            Assert.True(FileUpDownLoadOp.Instance.PutFileToLinuxAndLocalBK(strSrc, "bk.nc", strRemote + "/bk.nc"));
            Assert.Equal("G0 X1\r\nG1 Y2\r\n", File.ReadAllText(strSrc));
            Assert.Equal("G0 X1\nG1 Y2\n", File.ReadAllText(Path.Combine(strRemote, "bk.nc")));

            // A missing remote file gives false rather than an exception.
            Assert.False(FileUpDownLoadOp.Instance.GetFileFromLinux(Path.Combine(strDir, "none.nc"), strRemote + "/none.nc"));
            FileUpDownLoadOp.Instance.DisConnectServer();

            string strHostKeyFile = Path.Combine(Application.StartupPath, "SSHHostKey_127.0.0.1.txt");
            File.WriteAllText(strHostKeyFile, "another key");
            bool bSent = new SSHFileOp().PutFileToLinux(strSrc, strRemote + "/key.nc");
            File.Delete(strHostKeyFile);
            Assert.False(bSent);
        }

        [Fact]
        public void FtpSendsAndFetchesNcFiles()
        {
            FileUpDownLoadOp.SetIPUserPsd("127.0.0.1", "galtero", Password, "", false, true);
            FtpFileOp ftp = new FtpFileOp();
            string strRemote = "/home/galtero/LaserAhead/nc_files";
            EmptyFolder(strRemote);
            string strDir = MakeNcFolder();

            Assert.True(ftp.PutSendNcDirectoryFilesToLinux(Path.Combine(strDir, "nc"), Path.Combine(strDir, "send")));
            Assert.Equal(new[] { "a.nc", "b.ngc" }, UtilsTests.Names(strRemote));
            Assert.Equal("G0 X1\nG1 Y2\n", File.ReadAllText(Path.Combine(strRemote, "a.nc")));

            Assert.True(ftp.GetFileFromLinux(Path.Combine(strDir, "back.nc"), strRemote + "/b.ngc"));
            Assert.Equal("G0 X1\nG1 Y2\n", File.ReadAllText(Path.Combine(strDir, "back.nc")));
            // A missing local source gives false.
            Assert.False(ftp.PutFileToLinux(Path.Combine(strDir, "none.nc"), strRemote + "/none.nc"));
            // Unlike the SFTP fetch, which flattened a subfolder, the FTP folder fetch reports
            // false once the remote folder holds a subfolder.
            Directory.CreateDirectory(Path.Combine(strRemote, "sub"));
            Assert.False(ftp.GetLinuxDirectorFiles(strDir + "/", strRemote));
            ftp.DisConnectServer();
        }

        [Fact]
        public void SimulationTouchesNothingButTheNoSimulationCheckVariant()
        {
            // The finally block restores plain SSH settings, so tests that run later do not
            // inherit simulation mode.
            FileUpDownLoadOp.SetIPUserPsd("127.0.0.1", "galtero", Password, "", false, false, true);
            try
            {
                string strSrc = Path.Combine(MakeNcFolder(), "nc", "a.nc");
                string strRemote = "/home/galtero/SolsaRex/nc_files/sim.nc";
                File.Delete(strRemote);
                // In simulation, PutFileToLinux reports success without writing anything, while
                // the NoSimulationCheck variant still writes the file.
                Assert.True(FileUpDownLoadOp.Instance.PutFileToLinux(strSrc, strRemote));
                Assert.False(File.Exists(strRemote));
                Assert.True(FileUpDownLoadOp.Instance.PutFileToLinuxNoSimulationCheck(strSrc, strRemote));
                Assert.True(File.Exists(strRemote));
            }
            finally
            {
                FileUpDownLoadOp.SetIPUserPsd("127.0.0.1", "galtero", Password, "", false);
            }
        }

        [Fact]
        public void VersionMatchesUntilTheControllerChangesIt()
        {
            // RecodeCurrentVersion stores the controller's current version. Rewriting the
            // controller's version file afterwards must make the comparison fail.
            FileUpDownLoadOp.SetIPUserPsd("127.0.0.1", "galtero", Password, "", false);
            VersionDetection.RecodeCurrentVersion();
            Assert.True(VersionDetection.ComPareVersionSame());
            File.WriteAllText("/home/galtero/InstallFolder/V7.0SetupVersion.txt", "V6.9\n");
            Assert.False(VersionDetection.ComPareVersionSame());
        }
    }
}
