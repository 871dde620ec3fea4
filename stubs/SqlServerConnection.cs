// SQL Server 替身（stand-in）：SQL Server 不能在这里运行，这个连接把工作流库的 T-SQL 交给 SQLite
// (Microsoft.Data.Sqlite) 执行。它只做库里的 SQL 用到的两处转换：打开时注册 getdate()，
// 命令把 T-SQL 的 "delete <表> where" 改写为 "delete from <表> where"。
using System;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// 接受 T-SQL 的 SQLite 连接
    /// </summary>
    public class SqlServerConnection : SqliteConnection
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">SQLite 连接串，如 "Data Source=:memory:"</param>
        public SqlServerConnection(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// 打开连接并注册 getdate()
        /// </summary>
        public override void Open()
        {
            base.Open();
            CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        /// <summary>
        /// 创建转换 T-SQL 的命令
        /// </summary>
        public override SqliteCommand CreateCommand()
        {
            return new SqlServerCommand { Connection = this, Transaction = Transaction };
        }

        /// <summary>
        /// 转换 T-SQL 的命令
        /// </summary>
        private class SqlServerCommand : SqliteCommand
        {
            private static readonly Regex deleteWithoutFrom = new Regex(@"^(\s*delete\s+)(?!from\s)", RegexOptions.IgnoreCase);

            public override string CommandText
            {
                get { return base.CommandText; }
                set { base.CommandText = value == null ? null : deleteWithoutFrom.Replace(value, "$1from "); }
            }
        }
    }
}
