/*
 * Holds client-wide settings in one lazily created instance. Paths are fixed when the instance is
 * built; the database type, connection string, menus and current user are assigned later by other
 * code. The database helpers read dbType and connStr from it on every call, so both must be set
 * before any query runs.
 */
using System;

using System.Collections.Generic;
using System.IO;
using System.Data.SqlClient;

using System.Windows.Forms;
using logSystem.Model;

namespace BELSABEX.Client
{
    /// <summary>
    /// 客户端运行时环境
    /// </summary>
    public class RuntimeEnv
    {
        /// <summary>
        /// Created on the first getInstance call and returned unchanged by every later call.
        /// </summary>
        protected static RuntimeEnv singleInstance;
        public struct SeverConfig
        {
            public string ServerName;
            public string DatabaseName;
            public string UserID;
            public string UserPass;
            public int DatabaseType;
        }
        /// <summary>
        /// 单例模式
        /// </summary>
        /// <returns>返回RuntimeEnv的单例类</returns>
        public static RuntimeEnv getInstance()
        {
            if (singleInstance == null)
            {
                singleInstance = new RuntimeEnv();
                
            }
            return singleInstance;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        private RuntimeEnv()
        {
            if (Corporation == null)
            {

                Corporation = "Example Co.";

                // appPath is whatever directory is current when the instance is first built, and
                // CommFun.writeLog builds its log and err folders under it.
                appPath = System.Environment.CurrentDirectory;

                systemPath = System.Environment.SystemDirectory;

                // The per-user data folder is created here if it is absent, so code using dataPath
                // or iniPath can assume the directory exists.
                dataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BELSABEX";

                if (!Directory.Exists(dataPath)) Directory.CreateDirectory(dataPath);

                iniPath = dataPath + "\\yst.sys";

            }
        }

        #region 属性

            public string Corporation;
        
            public string ComputerName;
            public string appPath;
            public string systemPath;
            public string dataPath, iniPath;

            public DateTime serverTime;
        
            public IntPtr mdiFormHwnd;
        
            private logSystem.PubEnum.dbType dbtype;

            private string connstr;

            private Dictionary<string, string> Dmenus;

            private modelUsers user;

            /// <summary>
            /// Setting dbType chooses the back end: Helper sends MSSqlServer to SQLDBHelper and
            /// every other value to OLEDBHelper.
            /// </summary>
            public logSystem.PubEnum.dbType dbType
            {
                get { return dbtype; }
                set { dbtype = value; }
            }
            public string connStr
            {
                get { return connstr; }
                set { connstr = value; }
            }

            public Dictionary<string, string> menus
            {
                get { return Dmenus; }
                set { Dmenus = value; }
            }
            public logSystem.Model.modelUsers curUser
            {
                get { return user; }
                set { user = value; }
               
            }
    #endregion
    



     }
}
