/*
 * Checks the client jobs that need no database: capital amounts, serial codes, the password
 * digest, logging, type loading and the RuntimeEnv singleton. The assembly attribute turns off
 * parallel test runs for the whole test assembly. As a result, tests that share the one RuntimeEnv
 * instance and the same dated log files, AccessTests included, run one at a time.
 */
using System;
using System.IO;
using BELSABEX;
using BELSABEX.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELSABEX.Tests
{
    public class JobTests
    {
        [Fact]
        public void ConvertToCn_WritesAmountsInCapitals()
        {
            // The case of 10^13 expects the overflow text instead of an amount.
            Assert.Equal("壹仟元零伍分", text.ConvertToCn(1000.05m));
            Assert.Equal("零元整", text.ConvertToCn(0m));
            Assert.Equal("溢出", text.ConvertToCn(10000000000000m));
            Assert.Equal("壹亿壹仟万元整", text.ConvertToCn(110000000m));
        }

        [Fact]
        public void getRoleCode_CountsOnFromTheLastCode()
        {
            string today = DateTime.Now.ToString("yyMMdd");
            // Date letters are replaced by today's date, and the trailing zeros act as a counter.
            // With no last code the counter starts at 01; otherwise one is added to the last
            // code's counter, carrying 09 to 10 while the suffix AB stays.
            Assert.Equal(today + "01", text.getRoleCode("yyMMdd00", null));
            Assert.Equal(today + "02", text.getRoleCode("yyMMdd00", today + "01"));
            Assert.Equal("PP" + today + "1001", text.getRoleCode("PPyyMMdd0000", "PP" + today + "1000"));
            Assert.Equal(today + "10AB", text.getRoleCode("yyMMdd00AB", today + "09AB"));
        }

        [Fact]
        public void convertCode_DigestsFiveTimes()
        {
            Assert.Equal("g53qxio9OvgAGNE0Pf2v3Q==", Security.convertCode("abc"));
            Assert.NotEqual(Security.convertCode("密码"), Security.convertCode("密钥"));
        }

        [Fact]
        public void writeLog_PutsEachKindInItsFolder()
        {
            string day = DateTime.Now.ToString("yyyyMMdd") + ".log";
            // A line at level 0 is expected in the day's file under log, and one at level -1 in
            // the day's file under err, both below appPath.
            CommFun.writeLog("plain line", "JobTests", 0);
            CommFun.writeLog("error line", "JobTests", -1);
            string appPath = RuntimeEnv.getInstance().appPath;
            Assert.Contains(" - JobTests - plain line", File.ReadAllText(Path.Combine(appPath, "log", day)));
            Assert.Contains("执行JobTests 出现异常：error line", File.ReadAllText(Path.Combine(appPath, "err", day)));
        }

        [Fact]
        public void InvokeRemoteClass_FindsExportedType()
        {
            Assert.Equal(typeof(text), CommFun.InvokeRemoteClass(typeof(text).Assembly.Location, "text"));
            Assert.Null(CommFun.InvokeRemoteClass(typeof(text).Assembly.Location, "NoSuchType"));
        }

        [Fact]
        public void InvokeRemoteClass_BadFileGivesNullAndErrorLine()
        {
            // A missing file gives null and writes its error to the err log instead of throwing.
            Assert.Null(CommFun.InvokeRemoteClass("no-such-plugin.dll", "text"));
            string err = Path.Combine(RuntimeEnv.getInstance().appPath, "err", DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("执行InvokeRemoteClass 出现异常", File.ReadAllText(err));
        }

        [Fact]
        public void getInstance_IsOneInstanceWithItsDataFolder()
        {
            RuntimeEnv env = RuntimeEnv.getInstance();
            Assert.Same(env, RuntimeEnv.getInstance());
            Assert.Equal(Environment.CurrentDirectory, env.appPath);
            Assert.True(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BELSABEX")));
        }
    }
}
