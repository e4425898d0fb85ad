// Stand-in for WMI (System.Management) off Windows: answers the four Win32 classes that
// LocationInfor asks for from this machine (network interfaces, /sys/block, /proc).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace System.Management
{
    public class ManagementClass
    {
        private string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            ManagementObjectCollection moc = new ManagementObjectCollection();
            // A class name other than these four falls through and gives an empty collection in
            // this stub, whereas System.Management throws a ManagementException for an invalid
            // class.
            switch (path)
            {
                case "Win32_NetworkAdapterConfiguration":
                    foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                        string[] ips = ni.GetIPProperties().UnicastAddresses.Select(a => a.Address)
                            .OrderBy(a => a.AddressFamily != AddressFamily.InterNetwork).Select(a => a.ToString()).ToArray();
                        moc.Add(new ManagementObject("IPEnabled", ips.Length > 0,
                            "MacAddress", string.Join(":", ni.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))),
                            "IpAddress", ips));
                    }
                    break;
                case "Win32_DiskDrive":
                    foreach (string disk in Directory.GetDirectories("/sys/block"))
                    {
                        if (!Directory.Exists(disk + "/device")) continue;
                        string model = disk + "/device/model";
                        moc.Add(new ManagementObject("Model", File.Exists(model) ? File.ReadAllText(model).Trim() : null));
                    }
                    break;
                case "Win32_Processor":
                    // ProcessorId as Windows writes it: CPUID leaf 1's EDX, then its EAX (the signature).
                    string[] edxFlags = "fpu vme de pse tsc msr pae mce cx8 apic - sep mtrr pge mca cmov pat pse36 pn clflush - dts acpi mmx fxsr sse sse2 ss ht tm ia64 pbe".Split(' ');
                    HashSet<string> sockets = new HashSet<string>();
                    foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Dictionary<string, string> cpu = block.Split('\n').Where(l => l.Contains(':'))
                            .GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim()).ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim());
                        string socket;
                        cpu.TryGetValue("physical id", out socket);
                        if (!sockets.Add(socket ?? "")) continue;
                        HashSet<string> flags = new HashSet<string>(cpu["flags"].Split(' '));
                        uint edx = 0;
                        for (int i = 0; i < 32; i++)
                            if (flags.Contains(edxFlags[i])) edx |= 1u << i;
                        uint family = uint.Parse(cpu["cpu family"]), model = uint.Parse(cpu["model"]);
                        uint eax = uint.Parse(cpu["stepping"]) | (model & 0xF) << 4 | Math.Min(family, 15) << 8 | (model >> 4) << 16 | (family - Math.Min(family, 15)) << 20;
                        moc.Add(new ManagementObject("ProcessorId", edx.ToString("X8") + eax.ToString("X8")));
                    }
                    break;
                case "Win32_ComputerSystem":
                    string memTotal = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
                    string arch = RuntimeInformation.OSArchitecture.ToString().ToUpper();
                    moc.Add(new ManagementObject("TotalPhysicalMemory", ulong.Parse(memTotal.Split(' ').Where(s => s != "").ElementAt(1)) * 1024,
                        "SystemType", (arch == "X64" ? "x64" : arch) + "-based PC"));
                    break;
            }
            return moc;
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObject
    {
        public Dictionary<string, PropertyData> Properties = new Dictionary<string, PropertyData>();

        public ManagementObject(params object[] nameValues)
        {
            for (int i = 0; i < nameValues.Length; i += 2)
                Properties[(string)nameValues[i]] = new PropertyData { Value = nameValues[i + 1] };
        }

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException from the dictionary in this
            // stub, whereas System.Management throws a ManagementException.
            get { return Properties[propertyName].Value; }
        }
    }

    public class PropertyData
    {
        public object Value;
    }
}
