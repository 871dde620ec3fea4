/*
 * Loads a workflow definition from _C01 and its activities from _C02, keeping the activities in a
 * dictionary keyed by name. ActivityInstance looks activities up by ID through FindActivity.
 * FirstActivity picks the activity whose incoming list is exactly the start node. Input parameters
 * are parsed lazily from the definition's XML. Only the constructor that takes a process id fills
 * Info; with the other constructor Info stays null.
 */
using System;
using System.Collections.Generic;
using altaTec.Data;
using System.Data;
using System.Xml;
using altaTec.DAL;
using altaTec.Design;

namespace altaTec.WorkFlow
{
    /// <summary>
    /// 流程定义
    /// </summary>
    public class ProcessDefinition
    {
        private eDbOperator dbOperator = null;
        private ProcessInputDefinition inputDefinition = null;
        private ProcessDefinitionInfo info = null;
        /// <summary>
        /// Keyed by activity Name, not ID, so FindActivity has to scan the values.
        /// </summary>
        private IDictionary<string, ActivityDefinitionInfo> activities = new Dictionary<string, ActivityDefinitionInfo>();

        public ProcessDefinition(eDbOperator dbOperator)
        {
            this.dbOperator = dbOperator;
        }

        public ProcessDefinition(altaTec.Data.eDbOperator dbOperator, string processId)
        {
            this.dbOperator = dbOperator;
            Init(processId);
        }

        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public ProcessDefinitionInfo Info
        {
            get { return info; }
        }

        public ActivityDefinitionInfo FirstActivity
        {
            get
            {
                ActivityDefinitionInfo actInfo = null;
                foreach (string name in activities.Keys)
                {
                    actInfo = activities[name];
                    if (IsFirstActivitiy(actInfo)) return actInfo;
                }
                return null;
            }
        }

        public bool IsFirstActivitiy(ActivityDefinitionInfo info)
        {
            // Exact string match, so an activity fed by the start node and by any other node does
            // not count as first.
            return info.IncomingActivitiesString == "StartNode1;";
        }

        public ActivityDefinitionInfo FindActivity(string activityId)
        {
            // Linear scan comparing IDs, returning null when none match.
            ActivityDefinitionInfo info = null;
            foreach (string name in activities.Keys)
            {
                info = activities[name];
                if (info.ID == activityId) return info;
            }
            return null;
        }

        public IDictionary<string, ActivityDefinitionInfo> Activities
        {
            get { return activities; }
        }

        private void Init(string processId)
        {
            // Expects the _C01 row to exist, since Rows[0] on an empty table throws. Each _C02 row
            // with this process id becomes an activity, and Dictionary.Add throws if two share a
            // Name.
            string sql = "select * from _C01 where C00='" + SqlEscape(processId) + "'";
            DataTable processTable = dbOperator.ExecuteTable(sql);
            info = new ProcessDefinitionInfo();
            info.ID = processTable.Rows[0]["C00"].ToString();
            info.Name = processTable.Rows[0]["C01"].ToString();
            info.Description = processTable.Rows[0]["C02"].ToString();
            info.DataEntityID = processTable.Rows[0]["C03"].ToString();
            info.InputParamsXml = processTable.Rows[0]["C11"].ToString();
            DataTable dt = dbOperator.ExecuteTable("select * from _C02 where C01='" + SqlEscape(info.ID) + "'");
            ActivityDefinitionInfo actInfo = null;
            for (int i = 0, count = dt.Rows.Count; i < count; i++)
            {
                actInfo = GetActivityDefinitionInfo(dt.Rows[i]);
                activities.Add(actInfo.Name, actInfo);
            }
        }
        public ActivityDefinitionInfo GetActivityDefinitionInfo(string activityDefinitionId)
        {
            // Also reads Rows[0], so an unknown id throws instead of returning null.
            DataTable dt = dbOperator.ExecuteTable("select * from _C02 where C00='" + SqlEscape(activityDefinitionId) + "'");
            return GetActivityDefinitionInfo(dt.Rows[0]);
        }

        public ActivityDefinitionInfo GetActivityDefinitionInfo(DataRow row)
        {
            ActivityDefinitionInfo actInfo = new ActivityDefinitionInfo();
            actInfo.ID = row["C00"].ToString();
            actInfo.Parent = this;
            actInfo.NodeType = row["C07"].ToString();
            actInfo.Name = row["C03"].ToString();
            actInfo.Description = row["C02"].ToString();
            actInfo.IncomingActivitiesString = row["C04"].ToString();
            actInfo.OutgoingActivitiesString = row["C05"].ToString();
            actInfo.RollbackActivitiesString = row["C06"].ToString();
            actInfo.SubFlowParamsXml = row["C23"].ToString();
            actInfo.DistributeOrganizations = row["C22"].ToString();
            string businessIDTemplate = row["C15"].ToString();
            // BusinessID is the text before the first semicolon, so "ABC;x" gives "ABC". A
            // non-empty value without a semicolon makes Substring throw.
            if (businessIDTemplate != "")
                actInfo.BusinessID = businessIDTemplate.Substring(0, businessIDTemplate.IndexOf(";"));
            // int.Parse throws on an empty or non-numeric cell.
            actInfo.SplitType = int.Parse(row["C08"].ToString());
            actInfo.JoinType = int.Parse(row["C09"].ToString());
            actInfo.ExecutorRoleIDList = row["C16"].ToString();
            // Node type "0" takes C21 as the executor filter that ActivityInstance.GetExecutors
            // parses. Any other type stores C21 as the split condition.
            if (actInfo.NodeType == "0")
                actInfo.ExecutorFilterCondition = row["C21"].ToString();//人工
            else
                actInfo.SplitCondition = row["C21"].ToString();//路由
            return actInfo;
        }

        public ProcessInputDefinition InputDefinition
        {
            get
            {
                // Parses once and caches. It returns null while the XML is empty. Each child of
                // the root becomes a parameter built from its desc and field attributes:
                // <params><p desc="A" field="f1"/></params> yields one parameter with FieldName
                // f1.
                if (inputDefinition == null)
                {
                    if (info.InputParamsXml != "")
                    {
                        inputDefinition = new ProcessInputDefinition();
                        XmlDocument xmldoc = new XmlDocument();
                        // With no resolver set, external entities and DTDs referenced by the XML
                        // are not fetched.
                        xmldoc.XmlResolver = null;
                        xmldoc.LoadXml(info.InputParamsXml);

                        ProcessInputParam param = null;

                        for (int i = 0; i < xmldoc.DocumentElement.ChildNodes.Count; i++)
                        {
                            param = new ProcessInputParam();
                            param.Description = xmldoc.DocumentElement.ChildNodes[i].Attributes["desc"].Value;
                            param.FieldName = xmldoc.DocumentElement.ChildNodes[i].Attributes["field"].Value;
                            inputDefinition.InputParams.Add(param);
                        }
                    }
                }
                return inputDefinition;
            }
        }

    }
}
