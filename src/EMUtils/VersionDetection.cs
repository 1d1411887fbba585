/*
 * Keeps a setup version text file in step between the local package folder and a fixed path on the
 * Linux host, using FileUpDownLoadOp.Instance. RecodeCurrentVersion uploads the local file.
 * ComPareVersionSame downloads the remote copy into a separate local file and compares the first
 * lines of the two files. SetIPUserPsd must have stored the connection settings before either is
 * first called, because that first call builds the transfer object.
 */
using EMUtils._02_FileOp.Ext;
using EMLoggerOp;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EMUtils
{
    public class VersionDetection
    {
        public static void RecodeCurrentVersion()
        {
            string SrcFileName = Application.StartupPath + @"\AheadLaserConfigFiles\Packages\V7.0SetupVersion.txt";
            string DscFileName = @"/home/galtero/InstallFolder/V7.0SetupVersion.txt";
            FileUpDownLoadOp.Instance.PutFileToLinux(SrcFileName, DscFileName);
        }
        public static bool ComPareVersionSame()
        {
            string SrcFileName = Application.StartupPath + @"\AheadLaserConfigFiles\Packages\V7.0SetupVersion.txt";
            string RemoteGetFileName = Application.StartupPath + @"\ReadV7.0SetupVersion.txt";
            string DscFileName = @"/home/galtero/InstallFolder/V7.0SetupVersion.txt";
            // The defaults differ, so if both files are empty the result is "0" against "-1" and
            // the versions compare unequal.
            string strVers = "0";
            string localVer = "-1";
            try
            {
                // The download result is not checked; the outcome depends on what ReadAllLines
                // then finds, and any exception from either read makes the method return false.
                FileUpDownLoadOp.Instance.GetFileFromLinux(RemoteGetFileName, DscFileName);
                string[] lines = File.ReadAllLines(RemoteGetFileName);
                if (lines.Count() > 0)
                {
                    strVers = lines[0];
                }
                else
                {
                    EMLogger.LogException("读取下位机安装包版本号失败......", true);
                }
                string[] localLines = File.ReadAllLines(SrcFileName);
                if (localLines.Count() > 0)
                {
                    localVer = localLines[0];
                }
                else
                {
                    EMLogger.LogException("读取本地安装包版本号失败......", true);
                }
                // Only the first lines are compared, ordinally and case-sensitively, after
                // trimming surrounding whitespace.
                if (string.Equals(strVers.Trim(), localVer.Trim()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                EMLogger.LogException("ComPareVersionSame()==>" + e.Message.ToString(), true);
                return false;
            }
        }
    }
}
