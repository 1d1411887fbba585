/*
 * Moves files between this PC and a remote FTP server through one FluentFTP client per instance.
 * The constructor checks the inherited server address and credentials, creates the client, and
 * pins its local socket address only when NetworkManagement confirms that the address belongs to a
 * plugged wired adapter. Each transfer method returns true at once in simulation mode, except the
 * NoSimulationCheck variants. Otherwise it takes the process-wide sendFileLocker and calls
 * ConnectToServer, which connects only when needed. Failures and exceptions are logged and
 * returned as false. The connection stays open between calls until DisConnectServer closes it.
 */
using EMLoggerOp;
using EMUtils;
using EMUtils._02_FileOp;
using GarraVel.NetWorkManagement;
using FluentFTP;
using FluentFTP.Rules;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace EMParameter
{
    public class FtpFileOp : FileOpBase
    {
        /// <summary>
        /// Static, so all instances share it and transfers in the process run one at a time, even
        /// though each instance has its own client. C# locks are re-entrant, so
        /// GetLinuxDirectorFiles can call GetFileFromLinux while it already holds this lock.
        /// </summary>
        private static readonly object sendFileLocker = new object();
        /// <summary>
        /// Created once in the constructor and reused by every call. It stays null when the
        /// constructor rejects the settings.
        /// </summary>
        FtpClient _client;

        public FtpFileOp()
        {
            //在系统默认的网络适配器里绑定FTP本地IP，如果无法绑定，　那不管，继续用操作系统的默认网卡

            if (strServerIP == null || strUserName == null || strPassword == null)
            {
                EMMsg.ShowError("FTP的IP地址，用户名或者密码设置不正确");
                EMLoggerOp.EMLogger.LogException("FTP的IP地址，用户名或者密码设置不正确！");
                // Returning here leaves _client null. DisConnectServer checks for that, and the
                // transfer methods reach it inside their try blocks, so they report false.
                return;
            }
            if (strServerIP.Length < 7 || strUserName.Length == 0 || strPassword.Length == 0)
            {
                EMMsg.ShowError("FTP的IP地址，用户名或者密码设置不正确");
                EMLoggerOp.EMLogger.LogException("FTP的IP地址，用户名或者密码设置不正确！");
                return;
            }
            _client = new FtpClient(strServerIP);
            _client.Credentials = new NetworkCredential(strUserName, strPassword);
            try
            {
                NetworkManagement FtpBindNetwork = new NetworkManagement();
                // IsBindLocalIPValid is evaluated first, so the adapter list is scanned even when
                // IsBindLoadAddress is false. Binding happens only when both conditions hold.
                if (FtpBindNetwork.IsBindLocalIPValid(strLocalAddress) && IsBindLoadAddress)   //先检查一下系统里是否有这个IP地址信息，再设置
                {
                    _client.Config.SocketLocalIp = IPAddress.Parse(strLocalAddress);
                    EMLogger.LogDebugInfo("FTP已经绑定了固定地址");
                }
            }
            catch
            {
                // Any exception, including one from IPAddress.Parse, is logged, and the client
                // keeps the operating system's choice of local address.
                EMLogger.LogException("FTP传输绑定IP地址失败！");
            }
        }
        public override bool ConnectToServer()
        {
            // An open connection is reused, and the method does not close it. Connect is not
            // wrapped in a try here, so a connection failure propagates to the caller's catch
            // block.
            if (!_client.IsConnected)
            {                    
                _client.Connect();
                EMLogger.LogInfoSystemOperation("2==>Connecting FTP server, Return " + _client.IsConnected.ToString());
            }
            return _client.IsConnected;  //方法不关闭
        }
        public override void DisConnectServer() //断开链接
        {
            try
            {
                if (_client != null)
                    _client.Disconnect();
            }
            catch (Exception ex)
            {
                // Errors are shown in a dialog and are not rethrown, so callers always continue.
                EMMsg.ShowError("DisConnectServer()==>关闭FTP发生异常：" + ex.Message);
            }

        }
        public override bool GetFileFromLinux(string strLocalPath, string strRemotePath)
        {
            // Simulation mode reports success without touching the network or the local file.
            if (bSimulationMode) return true;
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        // Any status other than Success, including Skipped, is reported as a
                        // failure.
                        if (_client.DownloadFile(strLocalPath, strRemotePath) == FtpStatus.Success)
                        {
                            return true;
                        }
                        else
                        {
                            EMLogger.LogException("1==>FTP==>在GetFileFromLinux()函数获取底层文件出错:" + strRemotePath);
                            return false;
                        }
                    }
                    else
                    {
                        EMLogger.LogException("2==>FTP==>在GetFileFromLinux()函数中无法连接FTP服务器" + strRemotePath);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    EMLogger.LogException("3==>FTP==>在GetFileFromLinux函数获取顶层文件出错：" + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Identical to GetFileFromLinux except that it ignores simulation mode, so it transfers
        /// even in a simulated run.
        /// </summary>
        public override bool GetFileFromLinuxNoSimulationCheck(string strLocalPath, string strRemotePath)
        {
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        if (_client.DownloadFile(strLocalPath, strRemotePath) == FtpStatus.Success)
                        {
                            return true;
                        }
                        else
                        {
                            EMLogger.LogException("1==>FTP==>在GetFileFromLinux()函数获取底层文件出错:" + strRemotePath);
                            return false;
                        }
                    }
                    else
                    {
                        EMLogger.LogException("2==>FTP==>在GetFileFromLinux()函数中无法连接FTP服务器" + strRemotePath);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    EMLogger.LogException("3==>FTP==>在GetFileFromLinux函数获取顶层文件出错：" + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the listing is non-empty and every item in it downloads; a
        /// subfolder is not fetched and so counts as a failure.
        /// </summary>
        public override bool GetLinuxDirectorFiles(string LocalFolder, string RemoteFolder)
        {
            if (bSimulationMode) return true;
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        FtpListItem[] myList = _client.GetListing(RemoteFolder);
                        // An empty or missing listing is treated as a failure, not as an empty
                        // success.
                        if (myList != null && myList.Length > 0)
                        {
                            bool bAllFilesGot = true;
                            foreach (FtpListItem item in myList)
                            {
                                // LocalFolder is joined to the name by plain concatenation, so it
                                // needs a trailing separator. The &= keeps the loop going after a
                                // failure, so every item is still attempted.
                                bAllFilesGot &= GetFileFromLinux(LocalFolder + item.Name, item.FullName);
                            }
                            return bAllFilesGot;
                        }
                        else
                        {
                            EMLogger.LogException("1==>FTP==>GetLinuxDirectorFiles()函数获取底层文件出错:" + RemoteFolder);
                            return false;
                        }
                    }
                    else
                    {
                        // Only this method also shows a dialog when it cannot connect. The other
                        // methods only log.
                        EMMsg.ShowError("2==>FTP==>在GetLinuxDirectorFiles()函数中无法连接FTP服务器" + RemoteFolder);
                        EMLogger.LogException("2==>FTP==>在GetLinuxDirectorFiles()函数中无法连接FTP服务器" + RemoteFolder);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    EMLogger.LogException("3==>FTP==>在GetLinuxDirectorFiles()函数出错：" + ex.Message);
                    return false;
                }
            }
        }
        public override bool PutFileToLinuxAndLocalBK(string strSrcFile, string strSendBKFileName, string strDscFile)
        {
            if (bSimulationMode) return true;
            lock (sendFileLocker)
            {
                try
                {
                    // The backup goes under StartupPath\TempSend, which is not created here. If
                    // that folder is missing, File.Copy throws and the method returns false.
                    string strBKSendFilePath = Application.StartupPath + "\\TempSend\\" + strSendBKFileName;
                    if (ConnectToServer())
                    {
                        // The copy happens only after the connection succeeds, and it overwrites
                        // an earlier backup with the same name. Dos2Unix and the upload both act
                        // on this copy, and the copy is left in TempSend afterwards.
                        System.IO.File.Copy(strSrcFile, strBKSendFilePath, true);
                        EMLogger.LogDebugInfo("1==>FTP==>PutFileToLinuxAndLocalBK()==>拷贝文件:" + strBKSendFilePath);
                        Dos2Unix(strBKSendFilePath);
                        EMLogger.LogDebugInfo("2==>FTP==>PutFileToLinuxAndLocalBK()==>格式转换:" + strBKSendFilePath);
                        if (_client.UploadFile(strBKSendFilePath, strDscFile) != FtpStatus.Success)
                        {
                            EMLogger.LogException("3==>FTP==>PutFileToLinuxAndLocalBK()函数下发文件失败==>" + strSrcFile);
                            return false;
                        }

                        EMLogger.LogDebugInfo("3==>FTP==>PutFileToLinuxAndLocalBK()==>下发文件:" + strBKSendFilePath);
                    }
                    else
                    {
                        EMLogger.LogException("1==>FTP==>PutFileToLinuxAndLocalBK()中Ftp服务器连接失败==>" + strSrcFile);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    EMLogger.LogException("2==>FTP==>PutFileToLinuxAndLocalBK()函数下发文件失败==>" + strSrcFile + "==>" + ex.Message.ToString());
                    return false;
                }
                return true;
            }
        }
        public override bool PutFileToLinux(string strSrcFile, string strDscFile)
        {
            if (bSimulationMode) return true;
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        if (_client.UploadFile(strSrcFile, strDscFile) != FtpStatus.Success)
                        {
                            EMLogger.LogException("3==>FTP==>PutFileToLinux()函数调用失败,下发文件失败==>" + strSrcFile);
                            return false;
                        }
                    }
                    else
                    {
                        EMLogger.LogException("1==>FTP==>PutFileToLinux()中Ftp服务器连接失败==>" + strSrcFile);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    EMLogger.LogException("2==>FTP==>PutFileToLinux()函数调用失败,下发文件失败==>" + strSrcFile + "==>" + ex.Message.ToString());
                    return false;
                }
                return true;
            }

        }

        public override bool PutFileToLinuxNoSimulationCheck(string strSrcFile, string strDscFile)
        {
            lock (sendFileLocker)
            {
                try
                {
                    if (ConnectToServer())
                    {
                        if (_client.UploadFile(strSrcFile, strDscFile) != FtpStatus.Success)
                        {
                            EMLogger.LogException("3==>FTP==>PutFileToLinux()函数调用失败,下发文件失败==>" + strSrcFile);
                            return false;
                        }
                    }
                    else
                    {
                        EMLogger.LogException("1==>FTP==>PutFileToLinux()中Ftp服务器连接失败==>" + strSrcFile);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    EMLogger.LogException("2==>FTP==>PutFileToLinux()函数调用失败,下发文件失败==>" + strSrcFile + "==>" + ex.Message.ToString());
                    return false;
                }
                return true;
            }

        }
        public override bool PutSendNcDirectoryFilesToLinux(string sendNcPath, string strSendTempPath)
        {
            if (bSimulationMode) return true;
            lock (sendFileLocker)
            {
                try
                {
                    // The connection is checked before any local folder is touched, so a failed
                    // connect leaves strSendTempPath as it was.
                    if (ConnectToServer() == false)
                    {
                        EMLogger.LogException("1==>FTP==>PutSendNcDirectoryFilesToLinux()中Ftp服务器连接失败==>" + sendNcPath);
                        return false;
                    }
                    DirectoryInfo ncDtr = new DirectoryInfo(sendNcPath);
                    // Only files directly in sendNcPath are taken; subfolders are not searched.
                    FileInfo[] allNcFilesInfo = ncDtr.GetFiles();

                    // The temp folder is wiped and recreated, so the upload contains only this
                    // batch's files.
                    if (Directory.Exists(strSendTempPath))
                        Directory.Delete(strSendTempPath, true);
                    Directory.CreateDirectory(strSendTempPath);

                    foreach (FileInfo file in allNcFilesInfo)
                    {
                        string strName = file.Name;
                        string strExtension = file.Extension;
                        // A file is skipped when its name contains "_templet" (case-sensitive) or
                        // its extension is .txt in any case. For example, "a_templet.nc" and
                        // "b.TXT" are skipped, while "c.nc" is copied.
                        if ((!(strName.Contains("_templet"))) && (strExtension.ToLower() != ".txt"))
                        {
                            System.IO.File.Copy(file.FullName, strSendTempPath + "\\" + file.Name, true);
                        }
                    }

                    DirectoryInfo tempDtr = new DirectoryInfo(strSendTempPath);
                    FileInfo[] tempFile = tempDtr.GetFiles();

                    List<FileInfo> ncFiles = new List<FileInfo>();

                    foreach (FileInfo file in tempFile)
                    {
                        // Dos2Unix is applied in place to each copy, so the files in sendNcPath
                        // are left unchanged.
                        Dos2Unix(file.FullName);
                    }

                    ncFiles = tempFile.ToList<FileInfo>().FindAll(v => (!(v.ToString().Contains("_templet"))) && (v.Extension.ToLower() != ".txt"));

                    // All files go to one fixed remote folder. Existing remote files are
                    // overwritten, the folder is created if needed, and each upload is verified
                    // with retry. Only results with IsSuccess are counted.
                    int ret = _client.UploadFiles(ncFiles.ToArray(), "/home/galtero/LaserAhead/nc_files", FtpRemoteExists.Overwrite, true, FtpVerify.Retry).Count(r => r.IsSuccess);
                    // For example, with 5 files and 4 successes, a dialog is shown and the method
                    // returns false. An empty selection gives 0 == 0, so it returns true and logs
                    // a total of 0.
                    if (ret != ncFiles.Count)
                    {
                        MessageBox.Show(string.Format("Fail to send NC files to FTP server, Total {0} files, Success {1} files", ncFiles.Count, ret));
                        EMLogger.LogException(string.Format("Fail to send NC files to FTP server, Total {0} files, Success {1} files", ncFiles.Count, ret));
                        return false;
                    }
                    else
                    {
                        EMLogger.LogInfoSystemOperation("Total " + ret.ToString() + " nc files sent by FTP");
                        return true;
                    }

                }
                catch (Exception ex)
                {
                    EMLogger.LogException("2==>FTP==>PutSendNcDirectoryFilesToLinux()函数调用失败,下发文件失败==>" + sendNcPath + "==>" + ex.Message.ToString());
                    return false;
                }
            }
        }


    }
}
