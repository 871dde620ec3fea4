/*
 * Represents one running step of a workflow and stores it in _WF_ActivityInstances. The row is
 * loaded lazily by id the first time InstanceInfo is read. Process, DefinitionInfo and
 * OutputDefinition are also lazy and chain through InstanceInfo: the definition is found by
 * looking up DefinitionID in the owning process's definition. CreateOutgoingActivities turns the
 * step's outgoing definitions into new instance rows, one per distribution organization, and
 * starts a child process where a sub-process is defined; it then records their ids in Outgoing.
 * State is 0 when a row is inserted, Activate sets 1 and Complete sets 2, each written through
 * SaveInstanceInfo's update-then-insert.
 */
using System;
using System.Collections.Generic;
using altaTec.Data;
using System.Data;
using altaTec.DAL;
using altaTec.Design;

namespace altaTec.WorkFlow
{
    public class ActivityInstance
    {
        private eDbOperator dbOperator;
        /// <summary>
        /// Owning process. It may be null, in which case Process loads it from
        /// InstanceInfo.ProcessInstanceID on first use.
        /// </summary>
        private ProcessInstance process = null;
        private ActivityInstanceInfo instanceInfo = null;
        private ActivityDefinitionInfo definitionInfo = null;//活动定义
        /// <summary>
        /// Cache filled by GetOutgoingActivities or CreateOutgoingActivities. Once set,
        /// GetOutgoingActivities returns it without reading Outgoing again.
        /// </summary>
        private IList<ActivityInstance> outgoingActivities = null;//本活动的输出活动
        private ActivityInstance subActivity = null;
        /// <summary>
        /// Id used by the InstanceInfo getter to load the row. Null means a fresh GUID is generated
        /// on first read.
        /// </summary>
        private string activityInstanceId = null;
        /// <summary>
        /// Cached by OutputDefinition once its parameter values have been filled in.
        /// </summary>
        private ActivityOutputDefinition activityOutputDefinition = null;
        public ActivityInstance(eDbOperator dbOperator, ProcessInstance process)
        {
            this.dbOperator = dbOperator;
            this.process = process;
        }
        /// <summary>
        /// Builds an instance known only by id. Its process is resolved later through
        /// InstanceInfo.ProcessInstanceID.
        /// </summary>
        public ActivityInstance(eDbOperator dbOperator, string activityInstanceId)
        {
            this.dbOperator = dbOperator;
            this.activityInstanceId = activityInstanceId;
        }
        public ActivityInstance(eDbOperator dbOperator, ProcessInstance process, string activityInstanceId)
        {
            this.dbOperator = dbOperator;
            this.process = process;
            this.activityInstanceId = activityInstanceId;
        }
        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal. Null stays null,
        /// and string concatenation then renders it as nothing, giving ''.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        //创建本活动的初始业务实例
        public void CreateInstanceInfo()
        {
            // Sets instanceInfo directly, so the InstanceInfo getter will not query the database
            // for this instance. The row exists only after SaveInstanceInfo.
            instanceInfo = new ActivityInstanceInfo();
            instanceInfo.ID = altaTec.DAL.Helper.GetGuid();
            // Without a process, ProcessInstanceID stays null, and the insert in SaveInstanceInfo
            // then writes it as an empty literal.
            if (process != null)
                instanceInfo.ProcessInstanceID = process.InstanceInfo.ID;
        }
        /// <summary>
        /// 对应的工作流（流程）实例
        /// </summary>
        public ProcessInstance Process
        {
            get
            {
                if (process == null)
                {
                    // Reading InstanceInfo here may trigger the database load of this activity's
                    // own row.
                    process = new ProcessInstance(dbOperator, InstanceInfo.ProcessInstanceID);
                }
                return process;
            }
        }
        /// <summary>
        /// 活动定义
        /// </summary>
        public ActivityDefinitionInfo DefinitionInfo
        {
            get
            {
                if (definitionInfo == null)
                {
                    // Searches the process definition's activities by ID. The result is null when
                    // no activity matches.
                    definitionInfo = Process.Definition.FindActivity(InstanceInfo.DefinitionID);
                }
                return definitionInfo;
            }
        }
        //活动实例
        public ActivityInstanceInfo InstanceInfo
        {
            get
            {
                // On first read it takes the known id, or a new GUID, and then overwrites the
                // fields from the matching row. When no row exists the object keeps only that id,
                // which lets SaveInstanceInfo insert it later.
                if (instanceInfo == null)
                {
                    if (activityInstanceId == null)
                    {
                        activityInstanceId = altaTec.DAL.Helper.GetGuid();
                    }
                    instanceInfo = new ActivityInstanceInfo();
                    instanceInfo.ID = activityInstanceId;
                    InitInstanceInfo(activityInstanceId);
                }
                return instanceInfo;
            }
        }

        private void InitInstanceInfo(string nodeInstanceId)
        {
            InitInstanceInfo(dbOperator.ExecuteTable("select * from _WF_ActivityInstances where ActiInstID='" + SqlEscape(nodeInstanceId) + "'"));
        }
        private void InitInstanceInfo(DataTable dt)
        {
            // Only the first row is used, and an empty table leaves everything except ID
            // untouched. Values go through ToString(), so a database NULL arrives as an empty
            // string rather than null.
            if (dt.Rows.Count != 0)
            {
                instanceInfo.ID = dt.Rows[0]["ActiInstID"].ToString();
                instanceInfo.Outgoing = dt.Rows[0]["Outgoing"].ToString();
                instanceInfo.DefinitionID = dt.Rows[0]["ActiDefiID"].ToString();
                instanceInfo.State = dt.Rows[0]["State"].ToString();
                instanceInfo.ProcessInstanceID = dt.Rows[0]["ProcInstID"].ToString();
                instanceInfo.Name = dt.Rows[0]["Name"].ToString();
                instanceInfo.OrganizationID = dt.Rows[0]["OrgID"].ToString();
                instanceInfo.SubActivityID = dt.Rows[0]["SubActiInstID"].ToString();
            }
        }
        //保存活动实例信息
        public void SaveInstanceInfo()
        {
            // Null properties become the SQL keyword Null instead of a quoted literal, so those
            // columns are cleared rather than set to ''.
            string orgId = InstanceInfo.OrganizationID == null ? "Null" : "'" + SqlEscape(InstanceInfo.OrganizationID) + "'";
            string outgoing = InstanceInfo.Outgoing == null ? "Null" : "'" + SqlEscape(InstanceInfo.Outgoing) + "'";
            string subActiInstID = InstanceInfo.SubActivityID == null ? "Null" : "'" + SqlEscape(InstanceInfo.SubActivityID) + "'";
            string sql;
            // State is concatenated without quotes, so it is written as a bare value; Activate and
            // Complete supply it as "1" and "2".
            sql = "update _WF_ActivityInstances set SubActiInstID=" + subActiInstID + ",OrgID=" + orgId + ",Name='" + SqlEscape(InstanceInfo.Name) + "',Outgoing=" + outgoing + ",State=" + InstanceInfo.State
                + " where ActiInstID='" + SqlEscape(InstanceInfo.ID) + "'";
            int result = dbOperator.ExecuteNonQuery(sql);
            // Zero affected rows means no row has this ActiInstID yet, so the method falls back to
            // an insert. The insert always writes State 0 whatever State holds: a fresh child from
            // CreateOutgoingActivities lands as 0 and becomes 1 only when Activate saves it again.
            if (result == 0)
            {
                sql = "insert into _WF_ActivityInstances (ActiInstID,ProcInstID,ActiDefiID,State,Name,OrgID,Outgoing,SubActiInstID) values";
                sql = sql + " ('" + SqlEscape(InstanceInfo.ID) + "','" + SqlEscape(InstanceInfo.ProcessInstanceID) + "','" + SqlEscape(InstanceInfo.DefinitionID) + "',0,'" + SqlEscape(InstanceInfo.Name) + "'," + orgId + "," + outgoing + "," + subActiInstID + ")";
                dbOperator.ExecuteNonQuery(sql);
            }
        }
        //本活动的所有输出活动
        public IList<ActivityInstance> GetOutgoingActivities(string operatorId)
        {
            // The list is built once per object, so later calls return the same list even if
            // Outgoing changes.
            if (outgoingActivities == null)
            {
                outgoingActivities = new List<ActivityInstance>();
                string ids = InstanceInfo.Outgoing;
                // A null Outgoing means no outgoing instances were recorded, so they are created
                // and saved now. Otherwise each comma-separated id becomes an instance object that
                // loads its row lazily; "A,B" gives two instances.
                if (ids == null)
                {
                    CreateOutgoingActivities(operatorId);
                }
                else
                {
                    string[] idArray = ids.Split(',');
                    ActivityInstance actInst = null;
                    for (int i = 0; i < idArray.Length; i++)
                    {
                        // The process field is shared with each child. When it is null, each child
                        // loads its own process.
                        actInst = new ActivityInstance(dbOperator, process, idArray[i]);
                        outgoingActivities.Add(actInst);
                    }
                }
            }
            return outgoingActivities;
        }
        //生成输出活动
        public void CreateOutgoingActivities(string operatorId)
        {
            // Replaces any cached list, so calling this again creates and saves a second set of
            // rows.
            outgoingActivities = new List<ActivityInstance>();
            IList<ActivityDefinitionInfo> outputActivityDefinitions = DefinitionInfo.OutgoingActivities;
            int count = outputActivityDefinitions.Count;
            ActivityInstance outputActInst = null;
            ActivityInstance toActInst = null;
            ProcessDefinition processDefinition = null;
            ProcessInstance processInstance = null;
            string ids = "";
            string orgIdList;
            for (int i = 0; i < count; i++)
            {
                orgIdList = outputActivityDefinitions[i].DistributeOrganizations;
                // An empty organization list yields a single child named after the definition's
                // Description. Otherwise one child is made per organization id: "D1,D2" gives two
                // children with OrganizationID D1 and D2.
                if (orgIdList == "")
                {
                    outputActInst = new ActivityInstance(dbOperator, process);
                    outputActInst.CreateInstanceInfo();
                    outputActInst.InstanceInfo.DefinitionID = outputActivityDefinitions[i].ID;
                    outputActInst.InstanceInfo.Name = outputActivityDefinitions[i].Description;
                    ids = ids + "," + outputActInst.InstanceInfo.ID;
                    outputActInst.SaveInstanceInfo();
                    outgoingActivities.Add(outputActInst);
                }
                else
                {
                    string[] orgIds = orgIdList.Split(',');
                    for (int j = 0; j < orgIds.Length; j++)
                    {
                        outputActInst = new ActivityInstance(dbOperator, process);
                        outputActInst.CreateInstanceInfo();
                        outputActInst.InstanceInfo.DefinitionID = outputActivityDefinitions[i].ID;
                        outputActInst.InstanceInfo.OrganizationID = orgIds[j];
                        ids = ids + "," + outputActInst.InstanceInfo.ID;
                        outgoingActivities.Add(outputActInst);
                        // A sub-process on the child's definition starts a new process instance
                        // under this process's id, passing the child's filled-in output
                        // parameters. The id of the returned activity is stored as SubActivityID
                        // before the child is saved, so the link goes into the same insert.
                        if (outputActInst.DefinitionInfo.SubProcess != null)
                        {
                            processDefinition = new ProcessDefinition(dbOperator, outputActInst.DefinitionInfo.SubProcess.SubProcessID);
                            processInstance = new ProcessInstance(dbOperator, processDefinition);
                            toActInst = processInstance.CreateNewInstance(operatorId, Process.InstanceInfo.ID, outputActInst.OutputDefinition);
                            outputActInst.InstanceInfo.SubActivityID = toActInst.InstanceInfo.ID;
                        }
                        outputActInst.SaveInstanceInfo();
                    }
                }
            }
            // Each id was prefixed with a comma, so the first character is dropped: ",A,B" becomes
            // "A,B". With no outgoing definitions, Outgoing is saved as an empty string.
            if (ids != "") ids = ids.Substring(1);
            InstanceInfo.Outgoing = ids;
            SaveInstanceInfo();
        }
        /// <summary>
        /// Replaces each [#name#] or [#name(arg)#] token in the SQL with the text GetRoleFilterSql
        /// produces for it. The whole token text, argument included, is lowercased first. For
        /// example, "[#creatorfilter#]" becomes the creator id in quotes. The closing #] is
        /// searched from the start of the string, and scanning stops when none is found.
        /// </summary>
        private string ParseRoleFilter(string sql)
        {
            altaTec.DAL.GroupManager groupManager = new altaTec.DAL.GroupManager();
            int startIndex = sql.IndexOf("[#");
            if (startIndex != -1)
            {
                int endIndex;
                string roleFilter;
                while (startIndex != -1)
                {
                    endIndex = sql.IndexOf("#]");
                    if (endIndex == -1) break;

                    roleFilter = sql.Substring(startIndex + 2, endIndex - startIndex - 2);
                    // Replace swaps every occurrence of the same token at once. The next search
                    // starts one character past the current token's start.
                    sql = sql.Replace("[#" + roleFilter + "#]", GetRoleFilterSql(groupManager, roleFilter.ToLower()));
                    startIndex = sql.IndexOf("[#", startIndex + 1);
                }
            }
            return sql;
        }
        //本活动的执行者角色、用户、任务执行者的算法、集团、部门
        public IList<altaTec.Design.User> GetExecutors()
        {
            IList<altaTec.Design.User> users = new List<altaTec.Design.User>();
            string sql = "";
            // This read of DefinitionInfo loads the definition, which is why the later lines can
            // use the definitionInfo field directly.
            if (DefinitionInfo.ExecutorFilterCondition != "")
                sql = " and a.UserID in (" + ParseRoleFilter(definitionInfo.ExecutorFilterCondition) + ") ";
            if (InstanceInfo.OrganizationID != null)
            {
                sql += " and a.userid in (select UserID from _User_Dept_Cache where DeptID='" + SqlEscape(InstanceInfo.OrganizationID) + "')";
            }

            // The comma-separated role list becomes a quoted IN list, so "R1,R2" becomes
            // ('R1','R2'). The filter clauses built above are appended after the base query.
            sql = "select distinct a.UserID,a.UserName from _Users a,_User_Roles b,_C03 c where a.UserID=b.UserID and b.RoleID=c.C01 and c.C00='" + SqlEscape(definitionInfo.ID) + "' and b.RoleID in ('" + SqlEscape(definitionInfo.ExecutorRoleIDList).Replace(",", "','") + "')" + sql;
            DataTable dt = dbOperator.ExecuteTable(sql);
            altaTec.Design.User user = null;
            // Column 0 is UserID and column 1 is UserName, following the order of the select list.
            for (int i = 0, count = dt.Rows.Count; i < count; i++)
            {
                user = new altaTec.Design.User();
                user.ID = dt.Rows[i][0].ToString();
                user.Name = dt.Rows[i][1].ToString();
                users.Add(user);
            }
            return users;
        }

        /// <summary>
        /// Splits a filter of the form name or name(args) and returns a SQL fragment for it. When
        /// the opening parenthesis is missing or at position 0, the whole text is the name.
        /// "groupfilter(x)" gives funcName "groupfilter" and args "x" and yields a subquery of
        /// users in the creator's group of that type. An unknown name returns an empty string.
        /// </summary>
        public string GetRoleFilterSql(altaTec.DAL.GroupManager groupManager, string filterName)
        {
            string sql = "";
            int index = filterName.IndexOf("(");
            string funcName;
            string args = null;
            if (index <= 0)
                funcName = filterName;
            else
            {
                funcName = filterName.Substring(0, index);
                args = filterName.Substring(index + 1, filterName.IndexOf(")") - index - 1);
            }
            switch (funcName)
            {
                // creatorid and deptid return the escaped value without quotes, while
                // creatorfilter wraps it in quotes itself. groupfilter and fieldvalue return
                // subqueries.
                case "creatorid":
                    sql = SqlEscape(Process.InstanceInfo.CreatorID);
                    break;
                case "deptid":
                    sql = SqlEscape(groupManager.GetUserGroupIDByTypeName(Process.InstanceInfo.CreatorID, args));
                    break;
                case "creatorfilter":
                    sql = "'" + SqlEscape(Process.InstanceInfo.CreatorID) + "'";
                    break;
                case "groupfilter":
                    sql = "select UserID from _User_Dept_Cache where DeptID='" + SqlEscape(groupManager.GetUserGroupIDByTypeName(Process.InstanceInfo.CreatorID, args)) + "'";
                    break;
                case "fieldvalue":
                    // The department id is read from the named column of the process's business
                    // data row.
                    sql = "select UserID from _User_Dept_Cache where DeptID='" + SqlEscape(Convert.ToString(Process.BusinessDataRow[args])) + "'";
                    break;
            }
            return sql;
        }
        //激活本活动
        public void Activate(string fromUser)
        {
            // Saves at once. An instance that has no row yet is inserted with State 0 instead,
            // because the insert ignores State.
            InstanceInfo.State = "1";
            SaveInstanceInfo();
        }
        /// <summary>
        /// 使用此属性获取到本活动的子流程输出变量
        /// </summary>
        public ActivityOutputDefinition OutputDefinition
        {
            get
            {
                // Fills the values of the sub-process parameters and caches the result. It returns
                // null, and keeps checking on later reads, when the activity defines no
                // sub-process. Type "f" copies the named business-data field of the process; type
                // "a" with the name OrganizationID copies this instance's organization; other
                // types keep their value.
                if (activityOutputDefinition == null)
                {
                    ActivityOutputDefinition actOutDefinition = DefinitionInfo.SubProcess;
                    if (actOutDefinition != null)
                    {
                        ActivityOutputParam param = null;
                        for (int i = 0, count = actOutDefinition.SubProcessParams.Count; i < count; i++)
                        {
                            param = actOutDefinition.SubProcessParams[i];
                            switch (param.VariableType)
                            {
                                case "f"://表单字段
                                    param.VariableValue = Process.BusinessDataRow[param.VariableName].ToString();
                                    break;
                                case "a"://其它，传入组织架构ID
                                    switch (param.VariableName)
                                    {
                                        case "OrganizationID":
                                            // Uses the instanceInfo field, which the
                                            // DefinitionInfo read above has already loaded through
                                            // InstanceInfo.
                                            param.VariableValue = instanceInfo.OrganizationID;
                                            break;
                                    }
                                    break;
                            }
                        }
                        activityOutputDefinition = actOutDefinition;
                    }
                }
                return activityOutputDefinition;
            }
        }
        //完成活动
        public void Complete()
        {
            // Follows the same update-then-insert path as Activate, with State "2".
            InstanceInfo.State = "2";
            SaveInstanceInfo();
        }

        public ActivityInstance SubActivity
        {
            get
            {
                // Lazily wraps the sub-process activity recorded by CreateOutgoingActivities and
                // is null while SubActivityID is null. The wrapper has only an id, so its process
                // is loaded from its own row.
                if (subActivity == null)
                {
                    if (InstanceInfo.SubActivityID != null)
                    {
                        subActivity = new ActivityInstance(dbOperator, InstanceInfo.SubActivityID);
                    }
                }
                return subActivity;
            }
        }


    }
}
