/*
 * Collects the local machine's network, disk, processor, memory and system-type details through
 * WMI queries and stores them in static string fields that every instance shares. Constructing a
 * LocationInfor runs the queries. Once mac has a value, later constructions return immediately.
 * Any exception stops the remaining queries and is logged through CommFun.writeLog.
 */
using System;
using System.Management;
namespace BELSABEX
{
    /// <summary>
    /// 服务端的硬件验证
    /// </summary>
    public class LocationInfor
    {
        /// <summary>
        /// 网卡mac地址 
        /// </summary>
        public static string mac;
        /// <summary>
        /// ip地址
        /// </summary>
        public static string ip;
        /// <summary>
        /// cpu编号
        /// </summary>
        public static string cpuId;
        /// <summary>
        /// 硬盘编号
        /// </summary>
        public static string diskId;
        /// <summary>
        /// 计算机名
        /// </summary>
        public static string computerName;
        /// <summary>
        /// 物理内存总容量
        /// </summary>
        public static string totalPhysicalMemory;
        /// <summary>
        /// 电脑系统类型  
        /// </summary>
        public static string systemType;
        /// <summary>
        /// The static fields stay null until an instance has been constructed.
        /// </summary>
        public LocationInfor()
        {
            ManagementClass mc;
            ManagementObjectCollection moc;
            try
            {
                // mac marks that collection already ran, so the queries only run while it is null.
                if (mac != null)
                {
                    return;
                }
                mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    if ((bool)mo["IPEnabled"])
                    {
                        mac = mo["MacAddress"].ToString();
                        Array ar = (Array)mo.Properties["IpAddress"].Value;
                        ip = ar.GetValue(0).ToString();
                        if (ip != "0.0.0.0")
                        {
                            break;
                        }
                    }
                }
                mc = new ManagementClass("Win32_DiskDrive");
                moc = mc.GetInstances();
                // Each drive overwrites diskId with its Model, so the last drive listed wins.
                foreach (ManagementObject mo in moc)
                {
                    diskId = (string)mo.Properties["Model"].Value;
                }
                
                mc = new ManagementClass("Win32_Processor");
                moc = mc.GetInstances();
                // As with drives, the last processor's ProcessorId is kept.
                foreach (ManagementObject mo in moc)
                {
                    cpuId = mo.Properties["ProcessorId"].Value.ToString();
                }
                // The computer name comes from the environment, not from WMI.
                computerName = System.Environment.GetEnvironmentVariable("ComputerName");
                //看物理内存
                mc = new ManagementClass("Win32_ComputerSystem");
                moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    totalPhysicalMemory = mo["TotalPhysicalMemory"].ToString();
                }
                //看系统类型
                mc = new ManagementClass("Win32_ComputerSystem");
                moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    systemType = mo["SystemType"].ToString();
                }
                moc = null;
                mc = null;
            }
            catch (Exception ex)
            {
                // Fields set before the failure keep their values and later ones stay null. If mac
                // was already set, later constructions do not retry.
                CommFun.writeLog(ex.Message, "获取本地硬件相关信息", -1);
            }
        }
    }
}
