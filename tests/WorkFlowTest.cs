using System;
using System.IO;
using System.Linq;
using altaTec.Data;
using SqlServerStandIn;
using Xunit;

// 各测试共用 eDbOperator 的静态默认连接，不能并行运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace altaTec.WorkFlow.Tests
{
    /// <summary>
    /// 测试基类：新的内存数据库，建好 schema.sql 的表和业务表 Expense（数据实体 E1）
    /// </summary>
    public abstract class WorkFlowTest : IDisposable
    {
        private SqlServerConnection connection = new SqlServerConnection("Data Source=:memory:");
        protected eDbOperator db;

        protected WorkFlowTest()
        {
            // This is set before db is built, because the parameterless eDbOperator copies the
            // default at construction. Library classes that build their own operator, such as
            // GroupManager, also use this connection.
            eDbOperator.DefaultConnection = connection;
            db = new eDbOperator();
            db.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            db.ExecuteNonQuery("create table Expense (ID varchar(50) primary key, Applicant varchar(50), Amount int, DeptID varchar(50))");
            InsertRows("_DataEntities (EntityID,ObjectID,PrimaryKey)", 3, "E1", "Expense", "ID");
        }

        protected void AddProcess(string id, string description, string inputXml = "")
        {
            // @p0 fills both C00 and C01, and every process uses entity E1.
            db.ExecuteNonQuery("insert into _C01 (C00,C01,C02,C03,C11) values (@p0,@p0,@p1,@p2,@p3)", id, description, "E1", inputXml);
        }

        protected void AddActivity(string id, string processId, string name, string incoming, string outgoing,
            string nodeType = "0", string roles = "", string condition = "", string organizations = "", string subProcess = "")
        {
            // C02 and C03 both get the name, so incoming and outgoing lists name activities by
            // name. C06 and C15 get the empty @p10, and C08 and C09 get 0. Roles, condition,
            // organizations and subProcess go to C16, C21, C22 and C23.
            db.ExecuteNonQuery("insert into _C02 (C00,C01,C02,C03,C04,C05,C06,C07,C08,C09,C15,C16,C21,C22,C23)"
                + " values (@p0,@p1,@p2,@p2,@p3,@p4,@p10,@p5,@p11,@p11,@p10,@p6,@p7,@p8,@p9)",
                id, processId, name, incoming, outgoing, nodeType, roles, condition, organizations, subProcess, "", 0);
        }

        /// <summary>
        /// 向表插入若干行，每行columns个值
        /// </summary>
        protected void InsertRows(string table, int columns, params object[] values)
        {
            // The row count is values.Length / columns using integer division. With columns 3 and
            // six values, the SQL ends in values (@p0,@p1,@p2),(@p3,@p4,@p5).
            string rows = string.Join(",", Enumerable.Range(0, values.Length / columns)
                .Select(r => "(" + string.Join(",", Enumerable.Range(r * columns, columns).Select(i => "@p" + i)) + ")"));
            db.ExecuteNonQuery("insert into " + table + " values " + rows, values);
        }

        protected void AddRecord(string id, string applicant, int amount, string deptId = null)
        {
            // A null deptId is stored as NULL through eDbOperator's DBNull mapping.
            db.ExecuteNonQuery("insert into Expense (ID,Applicant,Amount,DeptID) values (@p0,@p1,@p2,@p3)", id, applicant, amount, deptId);
        }

        /// <summary>
        /// 流程 P1：Fill 之后是 Check 和 Pay；在记录 R1 上由 U3 启动，返回首个活动
        /// </summary>
        protected ActivityInstance StartFillCheckPay()
        {
            AddProcess("P1", "");
            AddActivity("A1", "P1", "Fill", "StartNode1;", "Check;Pay;");
            AddActivity("A2", "P1", "Check", "Fill;", "");
            AddActivity("A3", "P1", "Pay", "Fill;", "");
            AddRecord("R1", "王五", 350);
            return new ProcessInstance(db, new ProcessDefinition(db, "P1")).CreateNewInstance("R1", "U3");
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
