/*
 * Moves files between this machine and a Linux host. FileOpBase holds static connection settings
 * shared by every instance, virtual transfer methods that succeed without doing anything, and
 * Dos2Unix, which turns CRLF into LF in text-like files before sending. SSHFileOp overrides the
 * transfers with one SftpClient per object. Unless a method's name ends in NoSimulationCheck, it
 * first returns true in simulation mode; otherwise it takes the shared lock, connects if needed,
 * moves the data and logs any failure as false. Its constructor reads the static settings, so they
 * must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using EMLoggerOp;
using System.Net.NetworkInformation;
using EMUtils._02_FileOp.Ext;
using Renci.SshNet;
using Renci.SshNet.Common;
using System.Windows.Forms;

namespace EMUtils._02_FileOp
{
    public class FileOpBase
    {
        /// <summary>
        /// These fields are static, so one set of settings serves every FileOpBase object; the
        /// SSHFileOp constructor reads server, user and password only when it runs, so later
        /// changes do not reach an existing client.
        /// </summary>
        public static string strServerIP = null;
        public static string strUserName = null;
        public static string strPassword = null;
        public static string strLocalAddress = "";
        public static bool IsBindLoadAddress = false;
        /// <summary>
        /// When true, each SSHFileOp transfer whose name lacks NoSimulationCheck returns true at
        /// once without connecting.
        /// </summary>
        public static bool bSimulationMode = false;
        public FileOpBase()
        { 
        }
        /// <summary>
        /// These defaults report success or do nothing, so any transfer a subclass does not
        /// override claims to succeed without moving a file.
        /// </summary>
        public virtual bool ConnectToServer()
        {
           return true;
        }
        public virtual void DisConnectServer()
        {
        }
        public virtual bool GetFileFromLinux(string localPath, string remotePath)
        {
            return true;
        }
        public virtual bool GetFileFromLinuxNoSimulationCheck(string localPath, string remotePath)
        {
            return true;
        }
        public virtual bool GetLinuxDirectorFiles(string LocalFolder, string RemoteFolder )
        {
            return true;
        }
        public virtual bool PutFileToLinuxAndLocalBK(string strSrcFile, string strSendBKFileName, string strDscFile )
        {
            return true;
        }
        public virtual bool PutFileToLinux(string strSrcFile, string strDscFile )
        {
            return true;
        }
        public virtual bool PutFileToLinuxNoSimulationCheck(string strSrcFile, string strDscFile)
        {
            return true;
        }
        public virtual bool PutSendNcDirectoryFilesToLinux(string sendNcPath, string strSendTempPath)
        {
            return true;
        }
        /// <summary>
        /// Rewrites a file in place, dropping each CR byte (0x0D) that is directly followed by LF
        /// (0x0A), so Windows line ends become Unix ones; a CR not followed by LF stays.
        /// </summary>
        protected void Dos2Unix(string fileName)
        {
            try
            {
                // The lower-cased extension is tested by substring, so ".ncx" passes through ".nc"
                // and ".off" through ".of"; a file with no extension or any other extension is
                // left unchanged.
                string ext = Path.GetExtension(fileName).ToLower();
                if (ext.IndexOf(".ngc") < 0 && ext.IndexOf(".nc") < 0 && ext.IndexOf(".ini") < 0 && ext.IndexOf(".of") < 0 && ext.IndexOf(".txt") < 0)
                {
                    return;
                }
                // The whole file is loaded before the write stream opens, so reading and
                // overwriting the same file do not interfere.
                byte[] buff = File.ReadAllBytes(fileName);
                // OpenWrite does not truncate, and the output is one byte shorter per removed CR,
                // so the SetLength below cuts off the stale tail of the old content.
                using (FileStream stream = File.OpenWrite(fileName))
                {
                    BinaryWriter bw = new BinaryWriter(stream);
                    int last = 0;
                    int curr = 0;
                    int start = 0;
                    do
                    {
                        // Example: the bytes 'A' CR LF 'B' find a CR at 1, write 'A' and set last
                        // to 2 so the LF is kept; the final write adds LF 'B', giving 'A' LF 'B'.
                        curr = Array.IndexOf(buff, (byte)0x0D, start);
                        // A CR that is the last byte has nothing after it and is kept.
                        if (curr >= 0 && curr + 1 < buff.Length && buff[curr + 1] == 0x0A)
                        {
                            bw.Write(buff, last, curr - last);
                            last = curr + 1;
                        }
                        // Start moves past every CR found, paired or not, so each search begins
                        // further on and the loop ends when IndexOf returns -1.
                        if (curr >= 0)
                        {
                            start = curr + 1;
                        }
                    } while (curr >= 0);
                    // Writes everything after the last removed CR, or the whole buffer when no CR
                    // was removed.
                    bw.Write(buff, last, buff.Length - last);
                    stream.SetLength(stream.Position);
                    // Flush(true) also asks the OS to write the data to disk before the file is
                    // uploaded.
                    stream.Flush(true);
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                // Conversion errors are logged and passed on, so the caller's catch fails the
                // upload.
                EMLogger.LogException("Download file failed:" + e.Message.ToString(), true);
                throw;
            }
        }
    }

    /// <summary>
    /// SFTP backend; every transfer holds the static sendFileLocker so only one transfer uses the
    /// shared client at a time. The server's host key is kept in SSHHostKey_[server IP].txt at
    /// the first connection, and a server with another key is refused.
    /// </summary>
    public class SSHFileOp : FileOpBase
    {
        /// <summary>
        /// Static, so the lock is shared by every SSHFileOp object in the process.
        /// </summary>
        private static readonly object sendFileLocker = new object();  //下发文件时加锁，下发完成以后解锁以便进行下一次文件下发
        /// <summary>
        /// Stays null when the constructor's checks fail; the transfer methods then hit an
        /// exception inside their try and return false, while DisConnectServer checks for null.
        /// </summary>
        private SftpClient _SshFile;
        public SSHFileOp():base()
        {
            // Both checks show and log an error and return early, so bad settings never make the
            // constructor throw; they only leave it without a client.
            if (strServerIP == null || strUserName == null || strPassword == null)
            {
                EMMsg.ShowError("1==>ConnectToServer()函数中无法连接SSH服务器,原因：IP,用户名或者密码为空", "Error");
                EMLogger.LogException("1==>ConnectToServer()函数中无法连接SSH服务器,原因：IP,用户名或者密码为空", true);
                return;
            }
            if (strServerIP.Length < 7 || strUserName.Length == 0 || strPassword.Length == 0)
            {
                EMMsg.ShowError("2==>ConnectToServer()函数中无法连接SSH服务器,原因：IP,用户名或者密码为空", "Error");
                EMLogger.LogException("2==>ConnectToServer()函数中无法连接SSH服务器,原因：IP,用户名或者密码为空", true);
                return;
            }
            _SshFile = new SftpClient(strServerIP, strUserName, strPassword);
            string strHostKeyFile = Application.StartupPath + @"\SSHHostKey_" + strServerIP + ".txt";
            // Runs during Connect. The first key seen for this IP is saved as Base64, so it
            // matches itself; after that the whole file text must equal the new key exactly or
            // Connect fails, and deleting the file lets the next key be accepted.
            _SshFile.HostKeyReceived += (sender, e) =>
            {
                string strHostKey = Convert.ToBase64String(e.HostKey);
                if (!File.Exists(strHostKeyFile))
                    File.WriteAllText(strHostKeyFile, strHostKey);
                e.CanTrust = File.ReadAllText(strHostKeyFile) == strHostKey;
            };
            EMLogger.LogDebugInfo("Create SSH File transfer client!");
            return;
        }
        /// <summary>
        /// Connects only when no session is open, so repeated calls reuse one connection; the
        /// transfer methods call it inside sendFileLocker, which keeps two threads from reaching
        /// Connect at once.
        /// </summary>
        public override bool ConnectToServer()
        {
            if (!_SshFile.IsConnected)//线程同时调用,判断还没有连接,两个线程同时调用,就出现异常的
            {
                _SshFile.Connect();
                EMLogger.LogInfoSystemOperation("Connecting SSH server, Return " + _SshFile.IsConnected.ToString());
            }
            return _SshFile.IsConnected;
        }
        public override void DisConnectServer()
        {
            if (_SshFile != null)
            {
                if (_SshFile.IsConnected)
                {
                    _SshFile.Disconnect();
                }
            }
        }
        /// <summary>
        /// File.Create makes or empties the local file before the download starts; any failure,
        /// including a refused host key, is logged and returned as false.
        /// </summary>
        public override bool GetFileFromLinux(string strLocalPath, string strRemotePath)
        {
            if (bSimulationMode)//127.0.0.1:8899,为了方便连接模拟器
            {
                return true;
            }
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        using (Stream st = File.Create(strLocalPath))
                        {
                            _SshFile.DownloadFile(strRemotePath, st);
                        }
                    }
                    else
                    {
                        EMLogger.LogException("1==>SSH==>GetFileFromLinux()函数中无法连接SSH服务器" + strRemotePath, true);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    EMLogger.LogException("2==>SSH==>GetFileFromLinux()==>" + e.Message.ToString(), true);
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Same steps as GetFileFromLinux, without the simulation shortcut.
        /// </summary>
        public override bool GetFileFromLinuxNoSimulationCheck(string strLocalPath, string strRemotePath)
        {
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        using (Stream st = File.Create(strLocalPath))
                        {
                            _SshFile.DownloadFile(strRemotePath, st);
                        }
                    }
                    else
                    {
                        EMLogger.LogException("1==>SSH==>GetFileFromLinux()函数中无法连接SSH服务器" + strRemotePath, true);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    EMLogger.LogException("2==>SSH==>GetFileFromLinux()==>" + e.Message.ToString(), true);
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Collects every remote file path under RemoteFolder, subfolders included, then downloads
        /// each into LocalFolder by bare file name; the two are joined by plain concatenation, so
        /// C:\Out\ and a.nc give C:\Out\a.nc, and LocalFolder needs its trailing separator.
        /// </summary>
        public override bool GetLinuxDirectorFiles(string LocalFolder, string RemoteFolder)
        {
            if (bSimulationMode)//127.0.0.1:8899
            {
                return true;
            }
            lock (sendFileLocker)
            {
                bool bAllFilesGot = true;
                try
                {
                    if (ConnectToServer())
                    {
                        List<string> filelist = new List<string>();
                        ListDirectory(RemoteFolder, ref filelist);
                        foreach (string strNcRemoteFileName in filelist)
                        {
                            string strLocalFileName = LocalFolder + Path.GetFileName(strNcRemoteFileName);
                            // Any file that fails makes the method return false; the nested lock
                            // is re-entrant on the same thread.
                            bAllFilesGot &= this.GetFileFromLinux(strLocalFileName, strNcRemoteFileName);
                        }
                    }
                    else
                    {
                        EMLogger.LogException("1==>SSH==>GetLinuxDirectorFiles()函数中无法连接SSH服务器" + RemoteFolder, true);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    EMLogger.LogException("2==>SSH==>GetLinuxDirectorFiles()==>" + e.Message.ToString(), true);
                    return false;
                }
                return bAllFilesGot;
            }
        }
        /// <summary>
        /// Depth-first walk; skipping the . and .. entries keeps the recursion from revisiting the
        /// current or parent folder, and only entries that are not folders are added, by full
        /// remote path.
        /// </summary>
        private void ListDirectory(string FoldName, ref List<string> files)
        {
            foreach (var item in _SshFile.ListDirectory(FoldName))
            {
                if (item.Name != "." && item.Name != "..")//如果是文件夹、继续查找
                {
                    if (item.IsDirectory)
                    {
                        ListDirectory(item.FullName, ref files);
                    }
                    else//如果是文件则添加到数组中
                    {
                        files.Add(item.FullName);
                    }
                }
            }
        }
        /// <summary>
        /// Works on a copy. The source is copied into TempSend under the startup folder with the
        /// given name, and that copy is converted by Dos2Unix and uploaded. The source stays
        /// unchanged and the converted copy remains afterwards.
        /// </summary>
        public override bool PutFileToLinuxAndLocalBK(string strSrcFile, string strSendBKFileName,string strDscFile)
        {
            if (bSimulationMode)//127.0.0.1:8899
            {
                return true;
            }
            lock (sendFileLocker)
            {
                try
                {
                    string tempDscFileName = Application.StartupPath + @"\TempSend\" + strSendBKFileName;
                    if (ConnectToServer())
                    {
                        // Overwrites an earlier copy of the same name; the TempSend folder must
                        // already exist, otherwise Copy throws and the method returns false.
                        System.IO.File.Copy(strSrcFile, tempDscFileName, true);
                        EMLogger.LogDebugInfo("1==>SSH==>PutFileToLinuxAndLocalBK()==>拷贝文件:" + tempDscFileName);
                        // Dos2Unix rethrows after logging, so a conversion error also lands in the
                        // catch below and nothing is uploaded.
                        base.Dos2Unix(tempDscFileName);
                        EMLogger.LogDebugInfo("2==>SSH==>PutFileToLinuxAndLocalBK()==>格式转换:" + tempDscFileName);
                        using (FileStream st = File.OpenRead(tempDscFileName))
                        {
                            _SshFile.UploadFile(st, strDscFile);
                        }
                        EMLogger.LogDebugInfo("3==>SSH==>PutFileToLinuxAndLocalBK()==>下发文件:" + tempDscFileName);
                    }
                    else
                    {
                        EMLogger.LogException("1==>SSH==>PutFileToLinuxAndLocalBK()函数中无法连接SSH服务器" + strSrcFile, true);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    EMLogger.LogKernerlException("2==>SSH==>PutFileToLinuxAndLocalBK()函数调用失败,下发文件失败==>" + strSrcFile + "==>" + e.Message.ToString());
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Uploads the file bytes as they are, with no line-end conversion.
        /// </summary>
        public override bool PutFileToLinux(string strSrcFile, string strDscFile )
        {
            if (bSimulationMode)//127.0.0.1:8899
            {
                return true;
            }
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        using (FileStream st = File.OpenRead(strSrcFile))
                        {
                            _SshFile.UploadFile(st, strDscFile);
                        }
                    }
                    else
                    {
                        EMLogger.LogException("1==>SSH==>PutFileToLinux()函数中无法连接SSH服务器" + strSrcFile, true);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    EMLogger.LogKernerlException("2==>SSH==>PutFileToLinux()函数调用失败 下发文件失败==>" + strSrcFile + "==>" + e.Message.ToString());
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same as PutFileToLinux, but it also runs in simulation mode.
        /// </summary>
        public override bool PutFileToLinuxNoSimulationCheck(string strSrcFile, string strDscFile)
        {
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        using (FileStream st = File.OpenRead(strSrcFile))
                        {
                            _SshFile.UploadFile(st, strDscFile);
                        }
                    }
                    else
                    {
                        EMLogger.LogException("1==>SSH==>PutFileToLinux()函数中无法连接SSH服务器" + strSrcFile, true);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    EMLogger.LogKernerlException("2==>SSH==>PutFileToLinux()函数调用失败 下发文件失败==>" + strSrcFile + "==>" + e.Message.ToString());
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Sends the top-level files of sendNcPath to the fixed remote nc_files folder after
        /// converting copies of them with Dos2Unix in strSendTempPath; files whose name contains
        /// _templet, and .txt files, are left out.
        /// </summary>
        public override bool PutSendNcDirectoryFilesToLinux(string sendNcPath, string strSendTempPath)
        {
            if (bSimulationMode)//127.0.0.1:8899
            {
                return true;
            }
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        System.IO.DirectoryInfo SrcDir = new System.IO.DirectoryInfo(sendNcPath);
                        System.IO.FileInfo[] SrcFiles = SrcDir.GetFiles();

                        // Deleting and recreating the temp folder means no file from an earlier
                        // send is converted or uploaded again.
                        if (System.IO.Directory.Exists(strSendTempPath))
                        {
                            System.IO.Directory.Delete(strSendTempPath, true);
                        }
                        System.IO.Directory.CreateDirectory(strSendTempPath);
                        //拷贝以后统一进行Dos2Unix,防止文件夹的重写和追加
                        foreach (var item in SrcFiles)
                        {
                            string strName = item.Name;
                            string strExt = item.Extension;
                            if (strName.Contains("_templet") || strExt.ToLower() == ".txt")
                            {
                                continue;
                            }
                            System.IO.File.Copy(item.FullName, strSendTempPath + "\\" + item.Name, true);
                        }

                        System.IO.DirectoryInfo TempDir = new System.IO.DirectoryInfo(strSendTempPath);
                        System.IO.FileInfo[] TempFiles = TempDir.GetFiles();
                        List<System.IO.FileInfo> TempNcFiles = new List<System.IO.FileInfo>();
                        foreach (var item in TempFiles)
                        {
                            // Only the fresh copies are converted, so the files in sendNcPath keep
                            // their line ends.
                            base.Dos2Unix(item.FullName);
                        }
                        TempNcFiles = TempFiles.ToList().FindAll(v => !(v.ToString().Contains("_templet") || v.Extension.ToLower() == ".txt"));
                        foreach (var item in TempNcFiles)
                        {
                            // Uploads run through PutFileToLinux under the lock already held; the
                            // first failure logs, shows a message box and returns false, so the
                            // files after it are not sent.
                            if (PutFileToLinux(item.FullName, @"/home/galtero/SolsaRex/nc_files/" + item.Name) == false)
                            {
                                EMLogger.LogException("3==>SSH==>下发SendNC目录中的文件:" + item.FullName + "==>失败", true);
                                MessageBox.Show("3==>SSH==>下发SendNC目录中的文件:" + item.FullName + "==>失败");
                                return false;
                            }
                        }
                        // Reached only when every upload succeeded, so the count equals the number
                        // of files sent.
                        EMLogger.LogInfoSystemOperation("Total " + TempNcFiles.Count.ToString() + " nc files sent by SSH");
                    }
                    else
                    {
                        EMLogger.LogException("1==>SSH==>PutSendNcDirectoryFilesToLinux()函数中无法连接SSH服务器" + sendNcPath, true);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    EMLogger.LogException("2==>SSH==>PutSendNcDirectoryFilesToLinux()函数调用失败,下发文件失败==>" + sendNcPath + "==>" + e.Message.ToString(), true);
                    return false;
                }
            }
            return true;
        }
    }
}
