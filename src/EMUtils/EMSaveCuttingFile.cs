/*
 * Keeps copies of cutting (.nc) files for later inspection. SaveCuttingFile copies a file into a
 * fixed folder on drive D. SaveCuttingFileForCncError copies an nc file and its matching nsp file
 * into the program's Temp folder, tagged with an error number. The static constructor sets
 * bCanSaveFlag according to whether the D folder can be used, and when it can, starts a background
 * task that prunes old files from both folders. Only SaveCuttingFile checks bCanSaveFlag.
 */
using EMLoggerOp;
using EMParameter;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EMUtils
{
    public class EMSaveCuttingFile
    {
        static string strDir = "D:\\EMTempCuttingFile\\";

        static string strTempDir = Application.StartupPath + "\\Temp\\";
        /// <summary>
        /// Cleared when drive D is missing or setting up its folder throws. SaveCuttingFile then
        /// returns without copying.
        /// </summary>
        static bool bCanSaveFlag = true;

        /// <summary>
        /// 不需要保存的切割文件
        /// </summary>
        public static int[] CncErrorSaveFileArr;

        static EMSaveCuttingFile()
        {
            CncErrorSaveFileArr = new int[] {
                9008, 9017, 9132, 9133, 9134, 9135, 9136, 9137, 9138, 9139, 9140, 9150, 9151, 9152, 9153, 9154, 9155, 9156, 9157, 9158, 9159, 9160, 9161, 9162 };

            try {
                if (Directory.Exists("D:\\"))// 判断 D 盘是否存在
                {
                    if (!Directory.Exists(strDir))
                        Directory.CreateDirectory(strDir);
                    // The static constructor does not wait for this task, and the task swallows
                    // any exception. It starts only when drive D exists, so otherwise the Temp
                    // folder is not pruned either.
                    Task.Run(() => {
                        try
                        {
                            Delete7Daysfiles(strDir);
                            Delete7DaysTempErrorfiles(strTempDir);
                        }
                        catch { }
                    });
                }
                else
                    bCanSaveFlag = false;
            }
            catch (Exception)
            {
                bCanSaveFlag = false;
            }
        }
        public static void Delete7Daysfiles(string strDir)
        {
            if (!Directory.Exists(strDir))
                return;
            DateTime dtSevenDaysAgo = DateTime.Now.AddDays(-7);
            foreach (string strFile in Directory.GetFiles(strDir, "*.nc"))
            {
                FileInfo fileInformation = new FileInfo(strFile);

                // Age is judged by last access time here, while the Temp cleanup uses last write
                // time. A failed delete is logged and the loop moves on.
                if (fileInformation.LastAccessTime < dtSevenDaysAgo)
                {
                    try
                    {
                        fileInformation.Delete();
                    }
                    catch (Exception Ex)
                    {
                        EMLogger.LogException("删除7天以前的历史加工文件失败：" + Ex.Message);
                    }
                }
            }
        }
        public static void Delete7DaysTempErrorfiles(string strDir)
        {
            if (!Directory.Exists(strDir))
                return;
            DateTime dtSevenDaysAgo = DateTime.Now.AddDays(-7);
            foreach (string strFile in Directory.GetFiles(strDir))
            {
                FileInfo fileInformation = new FileInfo(strFile);
                string strName = fileInformation.Name;
                if (strName.StartsWith("TempError") && fileInformation.LastWriteTime < dtSevenDaysAgo)
                {
                    try
                    {
                        fileInformation.Delete();
                    }
                    catch (Exception Ex)
                    {
                        EMLogger.LogException("删除7天以前的历史加工文件失败：" + Ex.Message);
                    }
                }
            }
        }
        public static void SaveCuttingFile(string strCutFile)
        {
            try
            {
                if (!bCanSaveFlag)
                    return;
                if (!File.Exists(strCutFile))
                    return;
                string strNowTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                // The name is "Temp" plus a 14-digit timestamp with one-second resolution.
                // File.Copy does not overwrite, so a second save within the same second throws,
                // and the error is only logged.
                File.Copy(strCutFile, strDir + "/Temp" + strNowTime + ".nc");
            }
            catch (Exception ex)
            {
                EMLogger.LogMachineInfo("EMSaveCuttingFile SaveCuttingFile : Save cutting file error...... " + ex.Message);
            }
        }
        public static void SaveCuttingFileForCncError(int nErrorId, string strNcFile, string strNspFile)
        {
            try
            {
                string strTempDir = Application.StartupPath + "\\Temp\\";                                
                if (!File.Exists(strNcFile))
                    return;                                
                string strNowTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                // For example, error 9008 gives "TempError9008_" followed by the timestamp. The
                // nsp copy uses the same stem and is attempted only after the nc copy succeeds and
                // only if the nsp file exists.
                File.Copy(strNcFile, strTempDir + "\\TempError" + nErrorId.ToString() + "_" + strNowTime + ".nc");
                if (!File.Exists(strNspFile))
                    return;
                File.Copy(strNspFile, strTempDir + "\\TempError" + nErrorId.ToString() + "_" + strNowTime + ".nsp");
            }
            catch (Exception ex)
            {
                EMLogger.LogMachineInfo("EMSaveCuttingFile SaveCuttingFileForCncError : Save cutting file error...... " + ex.Message);
            }
        }
    }
}
