/*
 * Plain data holders for a workflow engine: process definitions, activity definitions, activity
 * instances and process input parameters, mostly get/set pairs over private fields. The activity
 * definition also does two conversions. It turns its ';'-terminated ID strings into lists of
 * sibling activities, looked up through its Parent process definition. It turns its sub-process
 * XML into an ActivityOutputDefinition. Both results are built on first read and then cached, so
 * Parent and the source strings must be set before those properties are first read.
 */
using System;
using System.Xml;
using System.Collections;
using altaTec.Data;

namespace altaTec.WorkFlow
{
    /// <summary>
    /// 工作流流程业务表输入参数信息
    /// </summary>
    public class ProcessInputParam
    {
        private string description = null;

        /// <summary>
        /// 参数描述
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private string fieldName = null;

        /// <summary>
        /// 字段名
        /// </summary>
        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        private string paramValue = null;

        /// <summary>
        /// 参数值
        /// </summary>
        public string ParamValue
        {
            get { return paramValue; }
            set { paramValue = value; }
        }
    }

    /// <summary>
    /// 工作流流程活动定义信息
    /// </summary>
    public class ActivityDefinitionInfo
    {
        private string id;
        private string flowId;
        private string name;
        private string description;

        /// <summary>
        /// IDs of linked activities, each followed by ';' (for example "a1;a2;"); GetNodes turns
        /// them into the lists below.
        /// </summary>
        private string outgoingActivitiesString;
        private string incomingActivitiesString;
        private string rollbackActivitiesString;

        private string businessId;
        private string nodeType;
        /// <summary>
        /// Semicolon-terminated conditions, one per outgoing activity in the same order;
        /// ProcessInstance.ExecuteCondition pairs condition i with OutgoingActivities[i].
        /// </summary>
        private string splitCondition = null;
        private int splitType;
        private int joinType;

        private string executorRoleIDList;
        private string executorFilterCondition;

        /// <summary>
        /// Owning process definition; GetNodes resolves IDs through its Activities, so every lazily
        /// built list depends on it being set first.
        /// </summary>
        private ProcessDefinition parent;
        /// <summary>
        /// Caches for the lists built from the ID strings above; null means not built yet.
        /// </summary>
        private System.Collections.Generic.IList<ActivityDefinitionInfo> outgoingActivities = null;
        private System.Collections.Generic.IList<ActivityDefinitionInfo> incomingActivities = null;
        private System.Collections.Generic.IList<ActivityDefinitionInfo> rollbackActivities = null;

        private string subProcessParamsXml;
        /// <summary>
        /// Built from subProcessParamsXml on the first read of SubProcess and kept afterwards.
        /// </summary>
        private ActivityOutputDefinition subProcess = null;
        private string distributeOrganizations;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ActivityDefinitionInfo()
        {
        }

        /// <summary>
        /// 活动节点ID
        /// </summary>
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 流程ID
        /// </summary>
        public string FlowID
        {
            get { return flowId; }
            set { flowId = value; }
        }

        /// <summary>
        /// 节点名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 节点描述
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// 节点类型
        /// </summary>
        public string NodeType
        {
            get { return nodeType; }
            set { nodeType = value; }
        }

        /// <summary>
        /// 分支条件
        /// </summary>
        public string SplitCondition
        {
            get { return splitCondition; }
            set { splitCondition = value; }
        }

        /// <summary>
        /// 分支方式
        /// </summary>
        public int SplitType
        {
            get { return splitType; }
            set { splitType = value; }
        }

        /// <summary>
        /// 聚合方式
        /// </summary>
        public int JoinType
        {
            get { return joinType; }
            set { joinType = value; }
        }

        /// <summary>
        /// 业务ID，与业务操作相关联
        /// </summary>
        public string BusinessID
        {
            get { return businessId; }
            set { businessId = value; }
        }

        /// <summary>
        /// 父级
        /// </summary>
        public ProcessDefinition Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// 输出活动节点列表串
        /// </summary>
        public string OutgoingActivitiesString
        {
            get { return outgoingActivitiesString; }
            set { outgoingActivitiesString = value; }
        }


        /// <summary>
        /// 输入活动节点列表串
        /// </summary>
        public string IncomingActivitiesString
        {
            get { return incomingActivitiesString; }
            set { incomingActivitiesString = value; }
        }

        /// <summary>
        /// 回滚活动节点列表串
        /// </summary>
        public string RollbackActivitiesString
        {
            get { return rollbackActivitiesString; }
            set { rollbackActivitiesString = value; }
        }

        /// <summary>
        /// 分配的组织机构
        /// </summary>
        public string DistributeOrganizations
        {
            get { return distributeOrganizations; }
            set { distributeOrganizations = value; }
        }

        /// <summary>
        /// 角色ID列表
        /// </summary>
        public string ExecutorRoleIDList
        {
            get { return executorRoleIDList; }
            set { executorRoleIDList = value; }
        }

        /// <summary>
        /// 执行者过滤条件
        /// </summary>
        public string ExecutorFilterCondition
        {
            get { return executorFilterCondition; }
            set { executorFilterCondition = value; }
        }

        /// <summary>
        /// 输出活动节点列表
        /// </summary>
        public System.Collections.Generic.IList<ActivityDefinitionInfo> OutgoingActivities
        {
            get
            {
                // Built on first read only; a later change to OutgoingActivitiesString does not
                // rebuild this list.
                if (outgoingActivities == null)
                {
                    outgoingActivities = this.GetNodes(outgoingActivitiesString);
                }
                return outgoingActivities;
            }
        }

        /// <summary>
        /// 输入活动节点列表
        /// </summary>
        public System.Collections.Generic.IList<ActivityDefinitionInfo> IncomingActivities
        {
            get
            {
                // Same caching as OutgoingActivities, from IncomingActivitiesString.
                if (incomingActivities == null)
                {
                    incomingActivities = this.GetNodes(this.incomingActivitiesString);
                }
                return incomingActivities;
            }
        }

        /// <summary>
        /// 回滚节点列表
        /// </summary>
        public System.Collections.Generic.IList<ActivityDefinitionInfo> RollbackNodes
        {
            get
            {
                // Same caching as OutgoingActivities, from RollbackActivitiesString.
                if (rollbackActivities == null)
                {
                    rollbackActivities = this.GetNodes(this.rollbackActivitiesString);
                }
                return rollbackActivities;
            }
        }

        /// <summary>
        /// 根据节点ID列表串获取相应的节点列表
        /// </summary>
        /// <param name="nodesString"></param>
        /// <returns></returns>
        private System.Collections.Generic.IList<ActivityDefinitionInfo> GetNodes(string nodesString)
        {
            // Each ID must be followed by ';'. The loop stops one short of the split length,
            // dropping the empty piece after the last separator: "a1;a2;" splits into "a1", "a2"
            // and "", giving two activities. An empty string splits into one empty piece and gives
            // an empty list; a null string throws here.
            string[] nodes = nodesString.Split(';');
            System.Collections.Generic.IList<ActivityDefinitionInfo> list = new System.Collections.Generic.List<ActivityDefinitionInfo>();
            for (int i = 0; i < nodes.Length - 1; i++)
            {
                // Looks each ID up by key in the parent definition's Activities, keeping the order
                // of the string.
                list.Add(parent.Activities[nodes[i]]);
            }
            return list;
        }

        /// <summary>
        /// 子流程参数定义
        /// </summary>
        public string SubFlowParamsXml
        {
            get { return subProcessParamsXml; }
            // An empty string is stored as null, so SubProcess treats it like no sub-process
            // definition and returns null.
            set { subProcessParamsXml = value == "" ? null : value; }
        }

        /// <summary>
        /// 子流程参数定义
        /// </summary>
        public ActivityOutputDefinition SubProcess
        {
            get
            {
                // Cached after the first build; a later change to SubFlowParamsXml does not
                // rebuild it. With no XML it stays null and is checked again on each read.
                if (subProcess == null)
                {
                    if (subProcessParamsXml != null)
                    {
                        subProcess = new ActivityOutputDefinition();

                        XmlDocument xdoc = new XmlDocument();
                        // If LoadXml throws on malformed text, subProcess is already assigned, so
                        // a later read returns that object with no mode, ID or parameters set.
                        xdoc.LoadXml(subProcessParamsXml);

                        // Only the exact text "0" gives mode 0; any other value, such as "2" or
                        // "", gives 1. The root needs both mode and id attributes, since a missing
                        // one makes the indexer return null and .Value throw.
                        subProcess.SubProcessMode = (xdoc.DocumentElement.Attributes["mode"].Value == "0" ? 0 : 1);
                        subProcess.SubProcessID = xdoc.DocumentElement.Attributes["id"].Value;
                        ActivityOutputParam param = null;
                        XmlNodeList nodeList = xdoc.DocumentElement.ChildNodes;
                        // Each child node becomes one parameter in document order, so each child
                        // must be an element with desc, type and name attributes; a comment child
                        // has no attribute collection and throws.
                        for (int i = 0; i < xdoc.DocumentElement.ChildNodes.Count; i++)
                        {
                            param = new ActivityOutputParam();
                            param.Description = nodeList[i].Attributes["desc"].Value;
                            param.VariableType = nodeList[i].Attributes["type"].Value;
                            param.VariableName = nodeList[i].Attributes["name"].Value;
                            subProcess.SubProcessParams.Add(param);
                        }
                    }
                }
                return subProcess;
            }
        }
    }

    /// <summary>
    /// 工作流流程定义信息
    /// </summary>
    public class ProcessDefinitionInfo
    {
        private string dataEntityID;
        private string name;
        private string description;
        private string id;
        /// <summary>
        /// Raw XML text of the input parameters, stored without parsing in this class.
        /// </summary>
        private string inputParamsXml;

        public ProcessDefinitionInfo() { }

        /// <summary>
        /// 工作流流程定义ID
        /// </summary>
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 对应业务表ID
        /// </summary>
        public string DataEntityID
        {
            get { return dataEntityID; }
            set { dataEntityID = value; }
        }

        /// <summary>
        /// 流程定义名字
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 流程描述
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }


        /// <summary>
        /// 输入参数XML
        /// </summary>
        public string InputParamsXml
        {
            get { return inputParamsXml; }
            set { inputParamsXml = value; }
        }
    }

    /// <summary>
    /// 工作流流程活动实例信息
    /// </summary>
    public class ActivityInstanceInfo
    {
        private string name;
        private string id;
        private string definitionId;
        private string outgoing;
        private string organizationId;

        private string processInstanceId;
        private string subActivityId;
        /// <summary>
        /// New activity instances start in state "0" until set otherwise.
        /// </summary>
        private string state="0";

        /// <summary>
        /// 活动实例名
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 活动实例ID
        /// </summary>
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 所依据的流程定义ID
        /// </summary>
        public string DefinitionID
        {
            get { return definitionId; }
            set { definitionId = value; }
        }

        /// <summary>
        /// 子活动ID
        /// </summary>
        public string SubActivityID
        {
            get { return subActivityId; }
            // Empty strings are stored as null here, in Outgoing and in OrganizationID, so an
            // unset value reads as null, never "".
            set { subActivityId = value == "" ? null : value; }
        }

        /// <summary>
        /// 所属流程实例ID
        /// </summary>
        public string ProcessInstanceID
        {
            get { return processInstanceId; }
            set { processInstanceId = value; }
        }

        /// <summary>
        /// 输出节点ID
        /// </summary>
        public string Outgoing
        {
            get { return outgoing; }
            set { outgoing = value == "" ? null : value; }
        }

        /// <summary>
        /// 流程状态
        /// </summary>
        public string State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// 执行作业归属组织机构
        /// </summary>
        public string OrganizationID
        {
            get { return organizationId; }
            set { organizationId = value == "" ? null : value; }
        }
    }
}
