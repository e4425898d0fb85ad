/*
 * Lists the database kinds that RuntimeEnv.dbType is switched between.
 */
namespace logSystem
{
    public class PubEnum
    {
        /// <summary>
        /// 数据库类型
        /// </summary>
        public enum dbType
        {
            MSSqlServer,
            Access
        }
    }
}
