/*
 * Lists the machine's active IPv4 adapters, classifies each as wired, wireless or virtual, and
 * picks one address for a QR code. GetOnLineMacIPAddressList combines GetOnLineMacIPAddrees and
 * GetOnLineMacType for each adapter with a physical address, then sorts the list with
 * CompaerMacInfo. GetQRCodeIPAddress chooses from that sorted list.
 */
using EMLoggerOp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;

namespace EMUtils
{
    public class MacIPAddreesOp
    {
        public static List<MacInfo> GetOnLineMacIPAddressList()  //返回 （硬件有线网卡;硬件无线网卡;虚拟网卡）地址信息
        {
            List<MacInfo> lstMacInfo = new List<MacInfo>();
            try
            {
                NetworkInterface[] NetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface NetworkIntf in NetworkInterfaces)//遍历每一个接口
                {
                    // Interfaces without a physical address are ignored.
                    if (NetworkIntf.GetPhysicalAddress().ToString() == "")
                        continue;
                    string strIP = GetOnLineMacIPAddrees(NetworkIntf);
                    MacType macType = GetOnLineMacType(NetworkIntf);
                    // Adapters that are down or have no IPv4 address yield "", so they are left
                    // out.
                    if (strIP != "")
                    {
                        MacInfo info = new MacInfo(macType, strIP);
                        lstMacInfo.Add(info);
                    }
                }
            }
            catch (Exception Ex)
            {
                // An exception ends the scan, but the adapters collected so far are still sorted
                // and returned.
                EMLogger.LogException("获取在线的网卡的IP地址失败==>" + Ex.ToString());
            }
            lstMacInfo.Sort(new CompaerMacInfo());
            return lstMacInfo;
        }
        public static MacType GetOnLineMacType(NetworkInterface NetworkIntf)
        {
            string strNetPath = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + NetworkIntf.Id + @"\Connection";

            // read PnpInstanceID which tells what kind of device this is.
            RegistryKey rkn = Registry.LocalMachine.OpenSubKey(strNetPath, false);
            if (rkn != null)
            {
                string PnpInstanceID = rkn.GetValue("PnpInstanceID", "").ToString();
                int MediaSubType = Convert.ToInt32(rkn.GetValue("MediaSubType", 0));
                rkn.Close();
                // A PnpInstanceID starting with "PCI" means a hardware card, which is wireless if
                // its description contains "Wireless" and wired otherwise. Non-PCI adapters are
                // classified by MediaSubType: 1 means virtual and 2 means wireless.
                if (PnpInstanceID.Length > 3 && PnpInstanceID.Substring(0, 3) == "PCI")
                {
                    if (NetworkIntf.Description.Contains("Wireless"))
                        return MacType.WirelessCard;
                    else
                        return MacType.WiredCard;
                }
                else if (MediaSubType == 1)
                {
                    return MacType.VirtualCard;
                }
                else if (MediaSubType == 2)
                {
                    return MacType.WirelessCard;
                }
            }
            // A missing registry key or any other MediaSubType falls through to virtual.
            return MacType.VirtualCard;
        }
        private static string GetOnLineMacIPAddrees(NetworkInterface NetworkIntf)
        {
            string strIP = "";
            foreach (UnicastIPAddressInformation IPInfo in NetworkIntf.GetIPProperties().UnicastAddresses)
            {
                // When an adapter has several IPv4 addresses, the last one listed wins.
                if (IPInfo.Address.AddressFamily == AddressFamily.InterNetwork && NetworkIntf.OperationalStatus == OperationalStatus.Up)
                {
                    strIP = IPInfo.Address.ToString();
                }
            }
            return strIP;
        }
        public static string GetQRCodeIPAddress()
        {
            string strIP = "";
            List<MacInfo> lstMacInfo = MacIPAddreesOp.GetOnLineMacIPAddressList();
            // With fewer than two adapters, the method returns the empty string.
            if (lstMacInfo.Count < 2)
                return strIP;
            bool bFound = false;
            foreach (MacInfo info in lstMacInfo)
            {
                if (info._macType == MacType.WirelessCard)
                {
                    strIP = info._strIP;
                    bFound = true;
                    break;
                }
            }
            // As a fallback, the first adapter in sorted order whose address does not contain
            // "192.168.3." is used. If every address contains it, the result stays empty.
            if (!bFound)
            {
                foreach (MacInfo info in lstMacInfo)
                {
                    if (info._strIP.IndexOf("192.168.3.") < 0)
                    {
                        strIP = info._strIP;
                        break;
                    }
                }
            }
            return strIP;
        }
    }
    public class MacInfo
    {
        public MacType _macType;
        public string _strIP;
        public MacInfo(MacType macType, string Ip)
        {
            _macType = macType;
            _strIP = Ip;
        }
    }
}
