/*
 * Holds the process-wide file transfer object. Instance builds it once, on first use, as an
 * FtpFileOp or an SSHFileOp depending on _bUseFtpFileTransfer. SetIPUserPsd stores the static
 * FileOpBase settings and the backend choice, and must run before the first Instance access; later
 * calls change the settings but never replace the object already built.
 */
using EMParameter;

namespace EMUtils._02_FileOp.Ext
{
    //变成单例模式
    public class FileUpDownLoadOp
    {
        /// <summary>
        /// Read only when Instance first builds the object.
        /// </summary>
        public static bool _bUseFtpFileTransfer = false;
        private static readonly object SingletonLocker = new object();
        private static FileOpBase _Inst = null;
        public static FileOpBase Instance
        {
            get
            {
                // The outer check skips the lock once the object exists; the inner check under the
                // lock stops two threads from each creating one.
                if (_Inst == null)
                {
                    lock (SingletonLocker)
                    {
                        if (_Inst == null)
                        {
                            if (_bUseFtpFileTransfer)
                            {
                                _Inst = new FtpFileOp();
                            }
                            else
                            {
                                _Inst = new SSHFileOp();
                            }
                        }
                    }
                }
                return _Inst;
            }
        }
        /// <summary>
        /// Only stores values; nothing connects here, and the defaults select SSH with real
        /// transfers.
        /// </summary>
        public static void SetIPUserPsd(string srvIP, string userName, string userPsd, string LocalAddress, bool bBindLoadAddress, bool bUseFtpFileTransfer =false,bool bSimulation=false)
        {
            _bUseFtpFileTransfer = bUseFtpFileTransfer;
            FileOpBase.strServerIP = srvIP;
            FileOpBase.strUserName = userName;
            FileOpBase.strPassword = userPsd;
            FileOpBase.strLocalAddress = LocalAddress;
            FileOpBase.IsBindLoadAddress = bBindLoadAddress;
            FileOpBase.bSimulationMode =bSimulation;
        }
    }
}
