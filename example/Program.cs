using EMUtils;
using EMUtils._02_FileOp.Ext;
using System;
using System.IO;
using System.Windows.Forms;

namespace Example
{
    /// <summary>
    /// Does the calling program's part: points the library at the controller, sends a folder of NC
    /// files, then pushes and compares the installed version.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 5 || (args[0] != "ssh" && args[0] != "ftp" && args[0] != "sim"))
            {
                Console.WriteLine("Example.exe ssh|ftp|sim <controllerIP> <user> <password> <ncFolder>");
                return 1;
            }
            FileUpDownLoadOp.SetIPUserPsd(args[1], args[2], args[3], "", false, args[0] == "ftp", args[0] == "sim");

            string strSendTempPath = Path.Combine(Application.StartupPath, "SendNcTemp");
            bool bSent = FileUpDownLoadOp.Instance.PutSendNcDirectoryFilesToLinux(args[4], strSendTempPath);
            Console.WriteLine("PutSendNcDirectoryFilesToLinux: " + bSent);

            VersionDetection.RecodeCurrentVersion();
            Console.WriteLine("RecodeCurrentVersion: done");
            Console.WriteLine("ComPareVersionSame: " + VersionDetection.ComPareVersionSame());

            FileUpDownLoadOp.Instance.DisConnectServer();
            return 0;
        }
    }
}
