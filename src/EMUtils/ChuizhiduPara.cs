/*
 * Holds four lengths and an enable flag for a squareness angle calculation, kept in one static
 * instance. The static constructor loads that instance from XML the first time the class is used,
 * falling back to built-in defaults when the file is missing or unreadable. GetAngle derives the
 * angle from the lengths, and Write2File saves paraInst back, logging failures.
 */
using EMLoggerOp;
using System;
using System.IO;
using System.Windows.Forms;

namespace EMUtils
{
    public class ChuizhiduPara
    {
        public double L1 = 141.4;
        public double L2 = 141.4;
        public double AC = 100;
        public double AB = 100;
        public bool Enable;

        public static ChuizhiduPara paraInst;
        static string strFilePath = Application.StartupPath + "\\MachineConfigParamters\\ChuizhiduParaSetting.xml";

        static ChuizhiduPara()
        {
            try
            {                
                if (File.Exists(strFilePath))
                {
                    paraInst = EMXMLConfig.ReadXMLFile<ChuizhiduPara>(strFilePath);
                }
                else
                {
                    paraInst = new ChuizhiduPara();
                }
            }
            catch
            {
                paraInst = new ChuizhiduPara();
            }
        }
        public double GetAngle()
        {
            if (AC <= 0 || AB <= 0)
                return 0;
            // These are law-of-cosines terms. With the defaults, cos = (10000 + 10000 − 19993.96)
            // / 20000 ≈ 0.0003, so both angles are about 89.98° and the result is 90 − 0.5 × 180 =
            // 0. A cosine outside [−1, 1] makes Math.Acos return NaN.
            double cosABC_1 = (AC * AC + AB * AB - L2 * L2) / (2 * AC * AB);
            double cosABC_2 = (AC * AC + AB * AB - L1 * L1) / (2 * AC * AB);
            double angleABC_1 = Math.Acos(cosABC_1) * 180 / Math.PI;
            double angleABC_2 = Math.Acos(cosABC_2) * 180 / Math.PI;
            return Math.Round(90 - 0.5 * (angleABC_1 + 180 - angleABC_2), 2);
        }

        public static void Write2File()
        {
            try
            {
                EMXMLConfig.WriteXMLFile<ChuizhiduPara>(strFilePath, paraInst);
            }
            catch (Exception ex)
            {
                EMLogger.LogException(ex.Message + "==>" + strFilePath);
            }
        }

    }
}
