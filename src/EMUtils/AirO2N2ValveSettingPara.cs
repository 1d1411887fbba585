/*
 * Loads and saves one gas-valve option as XML under the startup folder. The constructor uses
 * default settings, with the flag false, when the file is missing or cannot be read. Write2File
 * writes the current Settings back and logs failures instead of throwing.
 */
using EMLoggerOp;
using System;
using System.IO;
using System.Xml.Serialization;

namespace EMUtils
{
    public class AirO2N2ValveSettingPara
    {
        /// <summary>
        /// This path starts with a backslash, so strStartupPath is expected without a trailing one.
        /// </summary>
        private string AirO2N2ValveFilePath = "\\MachineConfigParamters\\AirO2N2ValveSetting.xml";
        public AirO2N2ValveSetting Settings;
        string _strStartupPath = "";
        public AirO2N2ValveSettingPara(string strStartupPath)
        {
            try
            {
                _strStartupPath = strStartupPath;
                if (File.Exists(_strStartupPath + AirO2N2ValveFilePath))
                {
                    Settings = EMXMLConfig.ReadXMLFile<AirO2N2ValveSetting>(_strStartupPath + AirO2N2ValveFilePath);

                }
                else
                {
                    Settings = new AirO2N2ValveSetting();
                }
            }
            catch
            {
                Settings = new AirO2N2ValveSetting();
            }
        }
        /// <summary>
        /// Writes to the same path the constructor read from. An error is only logged, so the
        /// caller cannot tell whether the save worked.
        /// </summary>
        public void Write2File()
        {
            string strFilePath = _strStartupPath + AirO2N2ValveFilePath;
            try
            {
                EMXMLConfig.WriteXMLFile<AirO2N2ValveSetting>(strFilePath, Settings);
            }
            catch (Exception ex)
            {
                EMLogger.LogException(ex.Message + "==>" + strFilePath);
            }
        }
    }

    [XmlRoot("AirO2N2ValveSetting")]
    public class AirO2N2ValveSetting
    {
        public bool bCloseGasPowerAfterProgramEnd;
    }
}
