// 示例：宿主程序如何调用工作流库。数据库是 stubs/ 中的 SQL Server 替身（内存中的 SQLite）。
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using altaTec.Data;
using altaTec.Design;
using altaTec.WorkFlow;
using SqlServerStandIn;

class Program
{
    /// <summary>
    /// Main runs everything against one in-memory database, in a fixed order: the schema, the
    /// definition rows, the business data, then the instance, routing and task sending. Each later
    /// step reads rows that earlier steps wrote.
    /// </summary>
    static void Main()
    {
        // 宿主启动时设置一次默认连接，再把数据库操作类交给工作流库
        eDbOperator.DefaultConnection = new SqlServerConnection("Data Source=:memory:");
        // The parameterless constructor copies DefaultConnection when the object is built, so the
        // assignment above has to come first. Changing DefaultConnection afterwards would not
        // change this db.
        eDbOperator db = new eDbOperator();
        // schema.sql is read from the directory the program runs from and executed as one command.
        // The library tables used below, such as _C01, _C02, _C03, _DataEntities, _Users,
        // _User_Roles and _WF_Tasks, are expected to come from it.
        db.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));

        // 流程定义：填写报销单 -> 部门审批（角色 R1）-> 结束
        db.ExecuteNonQuery("insert into _C01 (C00,C01,C02,C03,C11) values (@p0,@p1,@p2,@p3,@p4)",
            "P1", "费用报销", "[#GetValueByDesc(Applicant)#]的报销单，金额[#GetValueByDesc(Amount)#]元", "E1", "");
        // Parameters are reused by name. @p6, an empty string, fills C06, C15, C21, C22 and C23.
        // @p8 fills both C08 and C09, and @p9 is the role list in C16, so each call below passes
        // exactly ten values.
        string activity = "insert into _C02 (C00,C01,C02,C03,C04,C05,C06,C07,C08,C09,C15,C16,C21,C22,C23)"
            + " values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p8,@p6,@p9,@p6,@p6,@p6)";
        // The incoming and outgoing lists end each entry with ';' and name other rows by their C03
        // value. For example, A1's outgoing "ManualNode2;" is A2's C03, and A2's outgoing
        // "EndNode1;" is A3's C03.
        db.ExecuteNonQuery(activity, "A1", "P1", "填写报销单", "ManualNode1", "StartNode1;", "ManualNode2;", "", "0", 0, "");
        db.ExecuteNonQuery(activity, "A2", "P1", "部门审批", "ManualNode2", "ManualNode1;", "EndNode1;", "", "0", 0, "R1");
        db.ExecuteNonQuery(activity, "A3", "P1", "结束", "EndNode1", "ManualNode2;", "", "", "2", 0, "");
        // This _C03 row pairs A2 with role R1, the same role A2 carries in C16. U1 and U2 are
        // given R1 below, while the creator U3 is not.
        db.ExecuteNonQuery("insert into _C03 (C00,C01) values (@p0,@p1)", "A2", "R1");

        // 业务表和它的一条记录；两个拥有角色 R1 的用户
        db.ExecuteNonQuery("create table Expense (ID varchar(50) primary key, Applicant varchar(50), Amount int)");
        db.ExecuteNonQuery("insert into Expense (ID,Applicant,Amount) values (@p0,@p1,@p2)", "R001", "王五", 350);
        // This row ties entity E1, which P1 names in C03, to the table Expense and its key column
        // ID.
        db.ExecuteNonQuery("insert into _DataEntities (EntityID,ObjectID,PrimaryKey) values (@p0,@p1,@p2)", "E1", "Expense", "ID");
        db.ExecuteNonQuery("insert into _Users (UserID,UserName) values (@p0,@p1),(@p2,@p3),(@p4,@p5)", "U1", "张三", "U2", "李四", "U3", "王五");
        // @p1 appears in both row tuples, so U1 and U2 both get role R1 from three values.
        db.ExecuteNonQuery("insert into _User_Roles (UserID,RoleID) values (@p0,@p1),(@p2,@p1)", "U1", "R1", "U2");

        // 在业务记录上启动流程实例
        ProcessDefinition definition = new ProcessDefinition(db, "P1");
        ProcessInstance process = new ProcessInstance(db, definition);
        // R001 is the Expense key inserted above, and U3 is passed as the creator of the instance.
        ActivityInstance first = process.CreateNewInstance("R001", "U3");
        Console.WriteLine("实例描述: " + process.InstanceInfo.Description);
        Console.WriteLine("首个活动: " + first.InstanceInfo.Name);

        // 从首个活动流转，列出下一活动的执行者
        ActivityInstance next = first.GetOutgoingActivities("U3")[0];
        Console.WriteLine("下一活动: " + next.InstanceInfo.Name);
        IList<User> executors = next.GetExecutors();
        foreach (User user in executors)
            Console.WriteLine("执行者: " + user.ID + " " + user.Name);

        // 保存创建者的任务，并把它发送给第一个执行者
        WorkTask task = new WorkTask(db);
        // Creator and Receiver are both U3, so this is the starting user's own task on the first
        // activity. It is written by Save before Send is called on it.
        task.ProcessInstanceID = process.InstanceInfo.ID;
        task.ActivityInstanceID = first.InstanceInfo.ID;
        task.Creator = "U3";
        task.Receiver = "U3";
        task.IncomingType = "发送";
        task.Save();
        XmlDocument xml = new XmlDocument();
        // The XML names each target activity instance by its id and lists the receiving user ids
        // as child elements. Only the first executor is sent the next activity here. The task test
        // uses the same shape with the element names a and u.
        xml.LoadXml("<send><activity id=\"" + next.InstanceInfo.ID + "\"><user>" + executors[0].ID + "</user></activity></send>");
        task.Send("U3", xml);

        // Every row of _WF_Tasks is listed, so the output shows what Save and Send left in the
        // table.
        DataTable tasks = db.ExecuteTable("select Receiver,Creator,IncomingType,ActiInstID from _WF_Tasks");
        foreach (DataRow row in tasks.Rows)
            Console.WriteLine("任务: 发给 " + row["Receiver"] + "，来自 " + row["Creator"] + "，" + row["IncomingType"]
                + "，活动 " + (row["ActiInstID"].ToString() == next.InstanceInfo.ID ? next.InstanceInfo.Name : row["ActiInstID"]));
        // Both activities are reloaded from the database by id, rather than read from first and
        // next, so the states printed are the ones Send stored. The task test expects "2" for the
        // sending activity and "1" for its targets.
        Console.WriteLine("活动状态: " + new ActivityInstance(db, first.InstanceInfo.ID).InstanceInfo.State
            + " " + new ActivityInstance(db, next.InstanceInfo.ID).InstanceInfo.State);
    }
}
