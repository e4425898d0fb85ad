// Shared by the stand-ins for Access (stubs/OleDb) and SQL Server (stubs/SqlServer): turns the
// T-SQL/Access paging SQL that the library writes into SQL that PostgreSQL runs.
using System.Linq;
using System.Text.RegularExpressions;

namespace BELSABEX.Stubs
{
    internal static class SqlDialect
    {
        public static string ToPostgres(string sql)
        {
            // select top N ... : limit N at the end of that select
            Match m;
            while ((m = Regex.Match(sql, @"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase)).Success)
            {
                int end = EndOf(sql, m.Index);
                sql = sql.Substring(0, m.Index) + "select " + sql.Substring(m.Index + m.Length, end - m.Index - m.Length) + " limit " + m.Groups[1].Value + sql.Substring(end);
            }
            // a derived table without an alias gets one
            int alias = 0;
            foreach (Match from in Regex.Matches(sql, @"\bfrom\s*\(", RegexOptions.IgnoreCase).Cast<Match>().Reverse())
            {
                int end = EndOf(sql, from.Index + from.Length);
                if (Regex.IsMatch(sql.Substring(end + 1), @"^\s*($|\)|;|where\b|order\b|group\b|limit\b)", RegexOptions.IgnoreCase))
                    sql = sql.Insert(end + 1, " t" + alias++);
            }
            return sql;
        }

        // where the text from start ends: the first ')' that closes no '(' opened after start, a ';' or the end
        private static int EndOf(string sql, int start)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                if (sql[i] == '(') depth++;
                else if (sql[i] == ';' && depth == 0 || sql[i] == ')' && depth-- == 0) return i;
            }
            return sql.Length;
        }
    }
}
