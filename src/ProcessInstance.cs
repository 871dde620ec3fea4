/*
 * Loads, creates and advances one workflow process instance stored in the _WF_ProcessInstances
 * table. Depending on the constructor, it loads the instance row by instance ID, or by definition
 * ID plus business record ID, or only keeps a definition so CreateNewInstance can add a new
 * instance. The definition, business entity and business data row are read lazily and cached in
 * fields. Creating an instance writes its row and then its first activity instance.
 * ExecuteCondition runs an activity's split conditions against the instance's business record to
 * choose outgoing activities.
 */
using System;
using System.Data;
using System.Collections;
using altaTec.Data;

namespace altaTec.WorkFlow
{
    /// <summary>
    /// 工作流流程实例类实现
    /// </summary>
    public class ProcessInstance
    {
        /// <summary>
        /// 数据库操作类
        /// </summary>
        private eDbOperator dbOperator = null;

        /// <summary>
        /// 工作流流程信息
        /// </summary>
        private ProcessInstanceInfo instanceInfo = null;

        /// <summary>
        /// 流程定义类
        /// </summary>
        private ProcessDefinition definition = null;

        /// <summary>
        /// 业务表
        /// </summary>
        private altaTec.Design.DataEntity entity = null;

        /// <summary>
        /// 业务数据
        /// </summary>
        private DataRow businessDataRow = null;

        /// <summary>
        /// 流程实例构造函数
        /// </summary>
        /// <param name="dbOperator"></param>
        /// <param name="instanceId"></param>
        public ProcessInstance(altaTec.Data.eDbOperator dbOperator, string instanceId)
        {
            this.dbOperator = dbOperator;
            // With no matching row instanceInfo stays null, and reading Definition then throws
            // because it needs InstanceInfo.DefinitionID.
            this.InitInfo(instanceId);
        }

        /// <summary>
        /// 流程实例构造函数
        /// </summary>
        /// <param name="dbOperator"></param>
        /// <param name="definition"></param>
        public ProcessInstance(altaTec.Data.eDbOperator dbOperator, ProcessDefinition definition)
        {
            // Leaves instanceInfo null for CreateNewInstance to fill. SaveInfo and
            // CreateNewInstance read the definition field directly, so they need this form or the
            // next one.
            this.dbOperator = dbOperator;
            this.definition = definition;
        }

        /// <summary>
        /// 构建流程实例类
        /// </summary>
        /// <param name="dbOperator">数据库操作类</param>
        /// <param name="definition">流程定义类</param>
        /// <param name="recordId">记录Id</param>
        public ProcessInstance(altaTec.Data.eDbOperator dbOperator, 
            ProcessDefinition definition, string recordId)
        {
            this.dbOperator = dbOperator;
            this.definition = definition;
            // Finds an existing instance of this definition for the given record; with no match,
            // instanceInfo stays null.
            this.InitInfo(definition.Info.ID, recordId);
        }

        /// <summary>
        /// 初始化流程定义
        /// </summary>
        /// <param name="definitionId">流程定义Id</param>
        private void InitDefinition(string definitionId)
        {
            definition = new ProcessDefinition(this.dbOperator, definitionId);
        }

        /// <summary>
        /// 流程实例信息
        /// </summary>
        public ProcessInstanceInfo InstanceInfo
        {
            get { return instanceInfo; }
        }

        /// <summary>
        /// 工作流流程定义
        /// </summary>
        public ProcessDefinition Definition
        {
            get
            {
                // Only instances loaded by instance ID start without a definition; it is then
                // loaded from the stored DefinitionID.
                if (definition == null)
                {
                    InitDefinition(this.InstanceInfo.DefinitionID);
                }

                return definition;
            }
        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        /// <param name="value">字符串值</param>
        /// <returns>转义后的字符串</returns>
        private static string SqlEscape(string value)
        {
            // Doubles single quotes so a value stays inside its quoted SQL literal: it's becomes
            // it''s. Null stays null, and concatenation then puts nothing between the quotes.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 根据流程实例Id初始化流程实例
        /// </summary>
        /// <param name="instanceId"></param>
        private void InitInfo(string instanceId)
        {
            string sql = "select * from _WF_ProcessInstances where ProcInstID='" + SqlEscape(instanceId) + "'";
            InitInfo(dbOperator.ExecuteTable(sql));
        }

        /// <summary>
        /// 根据流程定义ID,RecordID确定一个唯一的流程实例，并初始化
        /// </summary>
        /// <param name="definitionId"></param>
        /// <param name="recordId"></param>
        private void InitInfo(string definitionId, string recordId)
        {
            string sql = "select * from _WF_ProcessInstances where ProcDefiID='" 
                + SqlEscape(definitionId) + "' and RecordID='" + SqlEscape(recordId) + "'";

            InitInfo(dbOperator.ExecuteTable(sql));
        }

        /// <summary>
        /// 初始化更新流程实例运行信息
        /// </summary>
        /// <param name="dataTable">数据集</param>
        private void InitInfo(DataTable dataTable)
        {
            // Only the first row is read. With no rows, instanceInfo keeps its previous value,
            // null right after construction. Description is not read back.
            if (dataTable.Rows.Count > 0)
            {
                instanceInfo = new ProcessInstanceInfo();
                instanceInfo.ID = dataTable.Rows[0]["ProcInstID"].ToString();
                instanceInfo.CreatorID = dataTable.Rows[0]["CreatorID"].ToString();
                instanceInfo.DefinitionID = dataTable.Rows[0]["ProcDefiID"].ToString();
                instanceInfo.RecordID = dataTable.Rows[0]["RecordID"].ToString();
                instanceInfo.State = dataTable.Rows[0]["State"].ToString();
            }
        }

        /// <summary>
        /// 创建一个流程的新实例
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="recordId">主记录ID</param>
        /// <returns>首个活动实例</returns>
        public ActivityInstance CreateNewInstance(string recordId, string userID)
        {
            // RecordID must be set before GetInstanceDescription, which queries the business
            // record by it, and the instance row is saved before its first activity instance is
            // created.
            this.instanceInfo = new ProcessInstanceInfo();
            this.instanceInfo.CreatorID = userID;
            this.instanceInfo.ID = altaTec.DAL.Helper.GetGuid();
            this.instanceInfo.DefinitionID = this.definition.Info.ID;
            this.instanceInfo.RecordID = recordId;
            this.instanceInfo.Description = this.GetInstanceDescription();

            // With a fresh GUID the update in SaveInfo matches no row, so its insert branch runs.
            this.SaveInfo();

            string firstActivityId = this.definition.FirstActivity.ID;
            ActivityInstance instance = new ActivityInstance(this.dbOperator, this);
            instance.CreateInstanceInfo();
            instance.InstanceInfo.DefinitionID = firstActivityId;
            // The activity instance is named after the first activity's Description, not its Name.
            instance.InstanceInfo.Name = this.definition.FirstActivity.Description;
            instance.SaveInstanceInfo();

            return instance;
        }

        /// <summary>
        /// 根据子程序输出参数创建一个流程的新实例
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="parentId">父Id</param>
        /// <param name="sub">子程序定义</param>
        /// <returns>首个活动实例</returns>
        public ActivityInstance CreateNewInstance(string userID, 
            string parentId, ActivityOutputDefinition sub)
        {
            // Builds a one-row table with one DataType.String column per input parameter and fills
            // column i from sub-process parameter i. Pairing is by position only, so
            // sub.SubProcessParams needs at least as many entries, in the same order.
            DataTable table = new DataTable();
            DataRow row = table.NewRow();

            // Reading Definition here loads the definition if needed; the loop body then uses the
            // field, which is set by then.
            for (int i = 0; i < this.Definition.InputDefinition.InputParams.Count; i++)
            {
                table.Columns.Add(this.definition.InputDefinition.InputParams[i].FieldName, 
                    altaTec.Data.DataType.String);
                row[i] = sub.SubProcessParams[i].VariableValue;
            }
            table.Rows.Add(row);

            altaTec.DAL.BusinessData data = new altaTec.DAL.BusinessData(this.Entity);
            string recordId = data.AddNewRow(table);
            return this.CreateNewInstance(recordId, userID);
        }

        /// <summary>
        /// 流程实例的业务数据
        /// </summary>
        public DataRow BusinessDataRow
        {
            get
            {
                // A record that no longer exists leaves the field null, and the lookup is repeated
                // on the next read.
                if (businessDataRow == null)
                {
                    altaTec.DAL.BusinessData data = new altaTec.DAL.BusinessData(this.Entity);
                    DataTable table = data.GetDataTable(this.instanceInfo.RecordID);
                    if (table.Rows.Count > 0) businessDataRow = table.Rows[0];
                }

                return businessDataRow;
            }
        }

        /// <summary>
        /// 将流程实例保存数据库
        /// </summary>
        private void SaveInfo()
        {
            // Update first, insert on no match. An existing instance only has its State changed. A
            // new one is inserted with State 0 and getdate() as creation time, whatever
            // instanceInfo.State holds, and with the definition ID taken from the definition
            // field.
            string sql = "update _WF_ProcessInstances set State='" 
                + SqlEscape(instanceInfo.State) + "' where ProcInstId='" + SqlEscape(instanceInfo.ID) + "'";
            int affect = dbOperator.ExecuteNonQuery(sql);
            if (affect == 0)
            {
                sql = "insert into _WF_ProcessInstances "
                    + "(ProcInstID,ProcDefiID,RecordID,CreatorID,CreationTime,State,Description) values";
                sql += " ('" + SqlEscape(instanceInfo.ID) + "','" + SqlEscape(definition.Info.ID) + "','" + SqlEscape(instanceInfo.RecordID)
                    + "','" + SqlEscape(instanceInfo.CreatorID) + "',getdate(),0,'" + SqlEscape(instanceInfo.Description) + "')";
                dbOperator.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// 根据流程定义的描述标签获取流程实例的描述
        /// </summary>
        /// <returns></returns>
        public string GetInstanceDescription()
        {
            altaTec.DAL.DataEntityManager manager = new altaTec.DAL.DataEntityManager();
            altaTec.Design.DataEntity entity = manager.CreateDataEntity(Definition.Info.DataEntityID, dbOperator);

            // Appends a where clause on the real primary key, so entity.Sql must be a select
            // without its own where; the row found supplies the tag values.
            string sql = entity.Sql + " where " + entity.GetRealPrimaryKey() 
                + "='" + SqlEscape(instanceInfo.RecordID) + "'";
            DataTable dt = dbOperator.ExecuteTable(sql);

            // Tags of the form [#...#] in the definition description are replaced one at a time
            // until none remain; text without "[#" is returned unchanged.
            string instanceDesc = definition.Info.Description;
            int tagStart = instanceDesc.IndexOf("[#");
            string replaceTxt = null;
            if (tagStart != -1)
            {
                do
                {
                    int end = instanceDesc.IndexOf("#]");
                    // A "[#" with no closing "#]" ends the loop and stays in the result as
                    // written.
                    if (end == -1) break;

                    // The tag text sits between the first "[#" and the first "#]". For "A[#f#]B",
                    // tagStart is 1 and end is 4, so tag is "f".
                    string tag = instanceDesc.Substring(tagStart + 2, end - tagStart - 2);
                    string tagFunc = altaTec.DAL.Helper.GetTagFunction(tag);
                    string tagParams = altaTec.DAL.Helper.GetTagParas(tag);

                    // A tag with an unknown function is removed.
                    switch (tagFunc)
                    {
                        case "GetValueByDesc":
                            replaceTxt = DataTableTagReplace(dt, tagParams);
                            break;
                        default:
                            replaceTxt = null;
                            break;
                    }

                    // Replace swaps every copy of the same tag at once, and a null replacement
                    // removes them, since String.Replace treats a null new value as empty.
                    instanceDesc = instanceDesc.Replace("[#" + tag + "#]", replaceTxt);
                    tagStart = instanceDesc.IndexOf("[#");
                }
                while (tagStart != -1) ;
            }

            return instanceDesc;
        }

        /// <summary>
        /// 处理子程序参数
        /// </summary>
        /// <param name="subProcessParams"></param>
        /// <returns></returns>
        public System.Collections.Generic.IList<ActivityOutputParam> HandleSubProcessParam(
            System.Collections.Generic.IList<ActivityOutputParam> subProcessParams)
        {
            ActivityOutputParam param = null;
            for (int i = 0; i < subProcessParams.Count; i++)
            {
                param = subProcessParams[i];
                switch (param.VariableType)
                {
                    case "f":
                        break;
                    default:
                        break;
                }

            }
            return subProcessParams;
        }

        /// <summary>
        /// 自定义字符串替换
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        private string DataTableTagReplace(DataTable dt, string tag)
        {
            // Reads column tag from the first row of the record query, so the record must exist
            // and the tag parameter must name a column of that result, or the indexer throws.
            return dt.Rows[0][tag].ToString();
        }

        /// <summary>
        /// 流程实例对应的业务表
        /// </summary>
        public altaTec.Design.DataEntity Entity
        {
            get
            {
                // Loaded once from the definition's DataEntityID and reused by BusinessDataRow,
                // the sub-process CreateNewInstance and ExecuteCondition.
                if (entity == null)
                {
                    altaTec.DAL.DataEntityManager manager = new altaTec.DAL.DataEntityManager();
                    entity = manager.CreateDataEntity(Definition.Info.DataEntityID, this.dbOperator);
                }

                return entity;
            }
        }

        /// <summary>
        /// 执行活动结点的条件获得转出活动列表
        /// </summary>
        /// <param name="node">活动结点</param>
        /// <returns>满足条件的转出活动列表</returns>
        public System.Collections.Generic.IList<ActivityDefinitionInfo> ExecuteCondition(ActivityDefinitionInfo node)
        {
            System.Collections.Generic.IList<ActivityDefinitionInfo> outgoinglist = 
                new System.Collections.Generic.List<ActivityDefinitionInfo>();

            // Uses the same ';'-terminated layout as the outgoing activity IDs. The count is the
            // length minus one, which drops the piece after the last ';', so "a大于1;b等于2;" gives
            // two conditions.
            string[] conditions = node.SplitCondition.Split(';');
            string condition, countSql;
            DataTable condResult = null;
            int index = 0, count = conditions.Length - 1;
            // Built once; each condition becomes an extra and-clause on this count of the
            // instance's own business record, which is 0 or 1.
            countSql = "select count(*) from " + this.Entity.ObjectID + " where "
                + this.Entity.GetRealPrimaryKey() + "='" + SqlEscape(this.instanceInfo.RecordID) + "'";
            while (index < count)
            {
                condition = conditions[index];
                // Turns Chinese comparison words into SQL operators. "不等于" must be replaced before
                // "等于", which is part of it; the other order would turn "金额不等于5" into "金额不=5".
                condition = condition.Replace("大于", ">");
                condition = condition.Replace("小于", "<");
                condition = condition.Replace("不等于", "<>");
                condition = condition.Replace("等于", "=");

                // For condition "Amount>100" the query becomes countSql + " and (Amount>100)"; the
                // condition goes in as SQL text and must fit the entity's columns.
                condition = countSql + " and (" + condition + ")";
                condResult = dbOperator.ExecuteTable(condition);

                // A non-zero count means the record meets the condition, so the activity at the
                // same position is taken; several, or none, may be chosen.
                if (condResult.Rows[0][0].ToString() != "0")
                {
                    outgoinglist.Add(node.OutgoingActivities[index]);
                }
                index++;
            }
            return outgoinglist;
        }
    }
}
