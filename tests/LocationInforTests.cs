/*
 * Checks on Linux that constructing LocationInfor fills its static fields from this machine (a
 * non-loopback MAC, an IP, a 16-hex-digit cpuId, total memory and system type), and that a later
 * construction leaves an already-set field untouched.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace BELSABEX.Tests
{
    public class LocationInforTests
    {
        [Fact]
        public void LocationInfor_CollectsThisMachineOnce()
        {
            new LocationInfor();
            string[] macs = Directory.GetDirectories("/sys/class/net").Where(d => !d.EndsWith("/lo"))
                .Select(d => File.ReadAllText(d + "/address").Trim().ToUpper()).ToArray();
            Assert.Contains(LocationInfor.mac, macs);
            Assert.False(string.IsNullOrEmpty(LocationInfor.ip));
            Assert.Matches("^[0-9A-F]{16}$", LocationInfor.cpuId);
            string memTotal = File.ReadAllLines("/proc/meminfo")[0];
            // MemTotal is in kB, so "MemTotal: 16384 kB" must equal 16384 * 1024 = 16777216 bytes.
            Assert.Equal(long.Parse(memTotal.Split(' ').Where(s => s != "").ElementAt(1)) * 1024, long.Parse(LocationInfor.totalPhysicalMemory));
            Assert.EndsWith("-based PC", LocationInfor.systemType);

            string totalPhysicalMemory = LocationInfor.totalPhysicalMemory;
            // A marker value: if the second constructor collected again, it would overwrite this.
            LocationInfor.totalPhysicalMemory = "kept";
            new LocationInfor();
            Assert.Equal("kept", LocationInfor.totalPhysicalMemory);
            // The fields are static, so the real value is put back for other tests.
            LocationInfor.totalPhysicalMemory = totalPhysicalMemory;
        }
    }
}
