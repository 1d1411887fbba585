/*
 * Finds wired Ethernet adapters and checks whether a given IPv4 address belongs to one of them.
 * The GetAllWired methods refill _lstNetworkCard, which NetworkCards exposes directly.
 * IsPCIAdapter reads each adapter's registry PnpInstanceID to tell PCI hardware from other
 * adapters. IsBindLocalIPValid refreshes the list, compares addresses numerically through
 * IP2ulong, and is the check FtpFileOp runs before binding its local socket.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GarraVel.NetWorkManagement
{
    /// <summary>
    /// 这个类专门用来识别网卡
    /// </summary>
    public class NetworkManagement
    {
        #region private variable
        /// <summary>
        /// This is public and returned as-is by NetworkCards, so callers see each refill and can
        /// modify the list.
        /// </summary>
        public List<NetworkInterface> _lstNetworkCard = new List<NetworkInterface>();
        #endregion

        #region Constructor
        public NetworkManagement()
        {
            
        }
        #endregion

        #region public function
        public List<NetworkInterface> NetworkCards
        {
            get
            {
                return _lstNetworkCard;
            }
        }
        public string GetIPAddressFromNetworkInterface(NetworkInterface adapter)
        {
            foreach (UnicastIPAddressInformation p in adapter.GetIPProperties().UnicastAddresses)
            {
                if (p.Address.AddressFamily == AddressFamily.InterNetwork)
                    return p.Address.ToString();
            }

            return "0.0.0.0";
        }
        public bool IsCablePlugged(NetworkInterface adapter)
        {           
            // Only OperationalStatus.Up counts as plugged; every other status counts as not
            // plugged.
            if (adapter.OperationalStatus == OperationalStatus.Up)
                return true;
            else
                return false;
        }

        public void GetAllWiredNetworkCards()
        {
            _lstNetworkCard.Clear();

            //获取全部网卡
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

            //首先遍历全部物理网卡中物理适配器
            foreach (NetworkInterface adapter in adapters)
            {
                // Match only physical NIC cards and PCI based physical NIC card type
                if (adapter.GetPhysicalAddress().ToString().Length == 12 && adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet && IsPCIAdapter(adapter))
                {
                    // An adapter is kept only when its physical address is 12 hex digits (a 6-byte
                    // MAC), its type is Ethernet, and its registry entry marks it as PCI. USB
                    // adapters are therefore excluded here.
                    _lstNetworkCard.Add(adapter);
                }
            }
          
        }

        public void GetAllWiredNetworkCardsIncludingPluggedUSBCard() //把USB网卡也加载进来，注意，必须是已经插上的USB网卡
        {
            _lstNetworkCard.Clear();

            //获取全部网卡
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

            //首先遍历全部物理网卡中物理适配器
            foreach (NetworkInterface adapter in adapters)
            {
                // Match only physical NIC cards and PCI based physical NIC card type
                if (adapter.GetPhysicalAddress().ToString().Length == 12 && adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet && IsPCIAdapter(adapter))
                {
                    _lstNetworkCard.Add(adapter);
                }
            }

            //如果_lstNetworkCard中没有任何已经插上的物理网卡，把mac地址不为空，并已经插上网线的有线网口也填补进来
            if (_lstNetworkCard.Count == 0)
            {
                // This fallback runs only when no PCI card was found. It accepts any Ethernet
                // adapter with a 6-byte MAC that is Up, which admits a plugged USB adapter. If any
                // PCI card exists, USB adapters are not added.
                foreach (NetworkInterface adapter in adapters)
                {
                    if (adapter.GetPhysicalAddress().ToString().Length == 12 && adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet && IsCablePlugged(adapter))
                    {
                        _lstNetworkCard.Add(adapter);
                    }
                }
            }
        }
        #endregion

        #region private function
        private bool IsPCIAdapter(NetworkInterface adapter) //判断物理网卡是不是插在PCI插槽上
        {
            /*
             * Microsoft has recently eliminated VirtualMachine from NetworkInterfaceType. As of 1/2016, Microsoft returns Virtual Machine cards as type Ethernet
             *
             * Therefore, we need a better way to distinguish VMPlayer Bridge Cards from the real PCI/USB NIC Cards
             *
             * 查注册表里这张网卡对应子键的PnpInstanceID键值，如果以“PCI”开头，那么这张网卡就是硬件的PCI接口插槽上的
             */

            #region 新的代码
            string strNetPath = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + adapter.Id + @"\Connection";

            // read PnpInstanceID which tells what kind of device this is.
            RegistryKey rkn = Registry.LocalMachine.OpenSubKey(strNetPath, false);
            if (rkn != null)
            {
                string PnpInstanceID = rkn.GetValue("PnpInstanceID", "").ToString();
                rkn.Close();
                // A missing key, or a PnpInstanceID that does not start with "PCI", gives false.
                if (PnpInstanceID.Length > 3 && PnpInstanceID.Substring(0, 3) == "PCI") return true;
            }
            #endregion

            return false;
        }
        #endregion
        #region self_define

        //简单的IP地址转换工具 - 把"192.168.3.1"这样格式的IP地址转换为ulong类型的数值。转换失败时返回0.
        public ulong IP2ulong(string ipAddress)
        {
            try
            {
                byte[] byteIP = IPAddress.Parse(ipAddress).GetAddressBytes();  //将一个string类型的IP地址，转换为byte[]
                ulong net = 0;
                foreach (byte b in byteIP)
                {
                    net <<= 8;
                    net |= b;
                }
                return net;
            }
            catch
            {
                return 0;
            }
        }
        public static bool IsIpConflict(string strNetSegment)
        {
            try
            {
                //获取到本机的机器名
                string strHostName = Dns.GetHostName();
                //获取本机的IP地址的数组;
                IPAddress[] strIPs = Dns.GetHostAddresses(strHostName);
                // The prefix match is textual, so "192.168.3" also counts 192.168.30.5. Two or
                // more IPv4 host addresses in the segment return true, and any exception returns
                // false.
                int num = 0;
                foreach (IPAddress ip in strIPs)
                {
                    //需要判断是否是IPV4地址
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                        if (ip.ToString().StartsWith(strNetSegment))
                            num++;
                }
                if (num > 1) //如果网卡上绑定的IP地址个数大于1就返回ture
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool IsBindLocalIPValid(string strLocalIP)
        {
            bool blFlag = false;
            // This refreshes _lstNetworkCard as a side effect, replacing whatever an earlier call
            // left in it.
            this.GetAllWiredNetworkCardsIncludingPluggedUSBCard();
            
            foreach (NetworkInterface thisNetwork in this.NetworkCards)
            {
                if (this.IsCablePlugged(thisNetwork))
                {
                    string strIPAddress = this.GetIPAddressFromNetworkInterface(thisNetwork).Trim();
                    // The check that the value is greater than 0 rules out both unparseable text
                    // and 0.0.0.0.
                    if (this.IP2ulong(strIPAddress) == this.IP2ulong(strLocalIP) && this.IP2ulong(strIPAddress) > 0)
                    {
                        blFlag = true;
                        break;
                    }
                }
            }
            IPAddress tmp = null;
            bool blValue = IPAddress.TryParse(strLocalIP, out tmp);

            return blFlag && blValue;
        }
        #endregion
    }
}
