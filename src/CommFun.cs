/*
 * Provides a daily text log and a loader that finds an exported type by simple name in an assembly
 * file. InvokeRemoteClass reports load failures through writeLog as an error entry.
 */
using System;

using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Management;
using System.Security.Cryptography;
using BELSABEX.Client;

namespace BELSABEX
{
    public class CommFun
    {
        /// <summary>
        /// 记录常规错误
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="funcation"></param>
        public static void writeLog(string msg, string funcation, int type)
        {
            string appPath = RuntimeEnv.getInstance().appPath + "\\";

            // Type -1 writes to the err folder with an exception-style line. Any other value
            // writes to the log folder. Both write one file per day, named from the current date
            // as yyyyMMdd.log under appPath, and append one line per call.
            switch (type)
            {
                case -1:
                    appPath += "err\\";
                    break;
                default:
                    appPath += "log\\";
                    break;
            }

            if (!Directory.Exists(appPath)) Directory.CreateDirectory(appPath);

            if (type == -1)
            {
                string strFileName = appPath + DateTime.Now.ToString("yyyyMMdd") + ".log";

                File.AppendAllText(strFileName, DateTime.Now.ToString("HH:mm:ss") + "执行" + funcation + " 出现异常：" + msg + "\r\n");
            }
            else
            {
                string strFileName = appPath + DateTime.Now.ToString("yyyyMMdd") + ".log";

                File.AppendAllText(strFileName, DateTime.Now.ToString("HH:mm:ss") + " - " + funcation + " - " + msg + "\r\n");
            }
        }

        
        /// <summary>
        /// Returns the matching Type object itself, not an instance of it. The result is null when
        /// no exported type has that Name or when loading throws; in the second case the message is
        /// also written to the err log.
        /// </summary>
        public static object InvokeRemoteClass(string assemblyFile, string typeName)
        {
            try
            {
                Assembly dldll = Assembly.LoadFrom(assemblyFile);
                Type[] mytype = dldll.GetExportedTypes();

                foreach (Type item in mytype)
                {
                    if (item.Name == typeName)
                    {
                        return item;
                    }
                }

            }
            catch(Exception e)
            {
                writeLog(e.Message, "InvokeRemoteClass", -1);
            }

            return null;

        }
    }
}
