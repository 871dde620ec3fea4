/*
 * Runs SQL for the workflow library on a DbConnection that the host supplies. The host sets the
 * static DefaultConnection once, and each operator built without arguments copies it at
 * construction, so those operators share one connection. Both Execute methods go through
 * CreateCommand, which opens the connection if needed, leaves it open, and binds the values as
 * @p0, @p1 and so on by position.
 */
using System;
using System.Data;
using System.Data.Common;

namespace altaTec.Data
{
    /// <summary>
    /// 数据库操作类：包装宿主程序交给的数据库连接
    /// </summary>
    public class eDbOperator
    {
        /// <summary>
        /// 默认数据库连接，由宿主程序启动时设置
        /// </summary>
        private static DbConnection defaultConnection = null;

        /// <summary>
        /// 数据库连接
        /// </summary>
        private DbConnection connection = null;

        /// <summary>
        /// 使用默认数据库连接构造
        /// </summary>
        public eDbOperator()
            : this(defaultConnection)
        {
        }

        /// <summary>
        /// 使用指定的数据库连接构造
        /// </summary>
        /// <param name="connection">数据库连接</param>
        public eDbOperator(DbConnection connection)
        {
            // A null connection is stored as given. The first command then fails when
            // CreateCommand reads its State.
            this.connection = connection;
        }

        /// <summary>
        /// 默认数据库连接
        /// </summary>
        public static DbConnection DefaultConnection
        {
            get { return defaultConnection; }
            // Operators already created keep the connection they copied, so setting this later
            // only affects operators built afterwards.
            set { defaultConnection = value; }
        }

        /// <summary>
        /// 执行查询，返回结果表
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="values">参数@p0、@p1…的值</param>
        /// <returns>结果表</returns>
        public DataTable ExecuteTable(string sql, params object[] values)
        {
            DataTable table = new DataTable();
            using (DbCommand command = CreateCommand(sql, values))
            using (DbDataReader reader = command.ExecuteReader())
            {
                // Load reads every row before the reader and command are disposed, so the returned
                // table stays usable afterwards.
                table.Load(reader);
            }
            return table;
        }

        /// <summary>
        /// 执行更新语句，返回影响的行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="values">参数@p0、@p1…的值</param>
        /// <returns>影响的行数</returns>
        public int ExecuteNonQuery(string sql, params object[] values)
        {
            using (DbCommand command = CreateCommand(sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 创建命令；连接未打开时打开它，并保持打开
        /// </summary>
        private DbCommand CreateCommand(string sql, object[] values)
        {
            // The connection is opened on first use and never closed here. Its owner disposes it,
            // as the test base class does.
            if (connection.State != ConnectionState.Open)
                connection.Open();
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            // Binding is purely positional: the i-th value becomes @pi, which lets SQL text use
            // one name such as @p6 several times. A null value is sent as DBNull.
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
