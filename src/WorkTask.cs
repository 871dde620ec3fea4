/*
 * Represents a row in _WF_Tasks, the item a user receives for an activity instance. Existing tasks
 * are loaded by id; a new task is filled through setters and inserted by Save, which also assigns
 * its GUID. Send does the hand-off: it activates each target activity named in an XML message and
 * saves a task for every listed receiver. It then completes the current activity and deletes this
 * task.
 */
using System;
using altaTec.Data;
using System.Data;
using altaTec.DAL;
using System.Xml;

namespace altaTec.WorkFlow
{
    public class WorkTask
    {
        private eDbOperator dbOperator;
        private string processInstanceId;
        private string processDefinitionId;
        private string receiver;
        private string creator;
        private string creationTime;
        private string incomingType;
        private string activityInstanceId;
        private string fromActivityInstanceId;
        /// <summary>
        /// Null until Save inserts the row or an existing id is passed to the constructor. Save
        /// acts only while it is null.
        /// </summary>
        private string workTaskId = null;
        public WorkTask(eDbOperator dbOperator, string workTaskId)
        {
            this.dbOperator = dbOperator;
            // An id starting with "-" carries a process definition id instead: "-P1" sets
            // ProcessDefinitionID to "P1" and leaves the task unsaved. An empty id makes Substring
            // throw.
            if (workTaskId.Substring(0, 1) == "-")//流程的第一个工作任务
            {
                processDefinitionId = workTaskId.Substring(1);
            }
            else
            {
                this.workTaskId = workTaskId;
                Init(workTaskId);
            }
        }

        public WorkTask(eDbOperator dbOperator)
        {
            this.dbOperator = dbOperator;
        }

        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public string ID
        {
            get { return workTaskId; }
            set { workTaskId = value; }
        }
        /// <summary>
        /// 工作任务对应的工作流实例ID
        /// </summary>
        public string ProcessInstanceID
        {
            get { return processInstanceId; }
            set { processInstanceId = value; }
        }
        /// <summary>
        /// 工作任务对应的工作流定义ID：工作任务ID前加一个负号
        /// </summary>
        public string ProcessDefinitionID
        {
            get { return processDefinitionId; }
            set { processDefinitionId = value; }
        }
        /// <summary>
        /// 工作任务对应的活动实例ID
        /// </summary>
        public string ActivityInstanceID
        {
            get { return activityInstanceId; }
            set { activityInstanceId = value; }
        }

        public string FromActivityInstanceID
        {
            get { return fromActivityInstanceId; }
            set { fromActivityInstanceId = value; }
        }


        /// <summary>
        /// 工作任务的接收者
        /// </summary>
        public string Receiver
        {
            get { return receiver; }
            set { receiver = value; }
        }
        /// <summary>
        /// 工作任务的发送者
        /// </summary>
        public string Creator
        {
            get { return creator; }
            set { creator = value; }
        }
        /// <summary>
        /// 工作任务发送时间
        /// </summary>
        public string CreationTime
        {
            get { return creationTime; }
            set { creationTime = value; }
        }

        public string IncomingType
        {
            get { return incomingType; }
            set { incomingType = value; }
        }

        public void Save()
        {
            // Inserts only when the task has no id yet, so saving a loaded or already saved task
            // does nothing. The time comes from the database's getdate(), not from CreationTime. A
            // null FromActivityInstanceID is written as SQL null.
            if (workTaskId == null)
            {
                workTaskId = altaTec.DAL.Helper.GetGuid();
                string sql = "insert into _WF_Tasks (TaskID,ProcInstID,Receiver,Creator,CreationTime,ActiInstID,FromActiInstID,IncomingType) values ";
                sql = sql + "('" + SqlEscape(workTaskId) + "','" + SqlEscape(processInstanceId) + "','" + SqlEscape(receiver) + "','" + SqlEscape(creator) + "',getdate(),'" + SqlEscape(ActivityInstanceID) + "'," + (fromActivityInstanceId == null ? "null" : "'" + SqlEscape(fromActivityInstanceId) + "'") + ",'" + SqlEscape(incomingType) + "')";
                dbOperator.ExecuteNonQuery(sql);
            }
        }

        public void Delete()
        {
            // Clears the id after deleting, so a later Save would insert a new row with a fresh
            // GUID.
            dbOperator.ExecuteNonQuery("delete _WF_Tasks where TaskID='" + SqlEscape(ID) + "'");
            workTaskId = null;
        }

        private void Init(string workTaskId)
        {
            // Only the process and activity instance ids are read back, so the other fields stay
            // null for loaded tasks. When no row matches, those two ids stay null as well.
            DataTable dt = dbOperator.ExecuteTable("select * from _WF_Tasks where TaskID='" + SqlEscape(workTaskId) + "'");
            if (dt.Rows.Count != 0)
            {
                processInstanceId = dt.Rows[0]["ProcInstID"].ToString();
                activityInstanceId = dt.Rows[0]["ActiInstID"].ToString();
            }
        }

        public void Send(String fromUser, XmlDocument paras)
        {
            // paras needs a root whose children carry an id attribute naming an activity instance
            // and hold receiver user ids as inner text. For example, <r><a
            // id="A1"><u>U1</u><u>U2</u></a></r> activates A1 and saves two tasks.
            ProcessInstance process = new ProcessInstance(dbOperator, processInstanceId);
            ActivityInstance actInst = new ActivityInstance(dbOperator, process, activityInstanceId);
            XmlNodeList list = paras.DocumentElement.ChildNodes;
            XmlNodeList users = null;
            ActivityInstance toNode;
            WorkTask workTask = null;
            string userId;
            for (int i = 0; i < list.Count; i++)
            {
                // Each target is built from its id alone, so its process id, used for the new
                // tasks, comes from the target's own row.
                toNode = new ActivityInstance(dbOperator, list[i].Attributes["id"].Value);
                toNode.Activate(fromUser);
                users = list[i].ChildNodes;
                for (int j = 0; j < users.Count; j++)
                {
                    userId = users[j].InnerText;
                    workTask = new WorkTask(dbOperator);
                    workTask.ActivityInstanceID = toNode.InstanceInfo.ID;
                    workTask.Creator = fromUser;
                    workTask.IncomingType = "发送";
                    workTask.ProcessInstanceID = toNode.Process.InstanceInfo.ID;
                    workTask.Receiver = userId;
                    workTask.Save();
                }
            }
            // Runs only after every target has been handled. An exception earlier leaves the
            // current activity and this task unchanged.
            actInst.Complete();
            Delete();
        }
    }
}
