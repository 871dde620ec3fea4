/*
 * Builds a DataEntity from the _DataEntities row whose EntityID matches. It passes that row's
 * ObjectID table name and PrimaryKey column, together with the caller's eDbOperator, which the
 * entity later uses for its SQL.
 */
using System.Data;
using altaTec.Data;
using altaTec.Design;

namespace altaTec.DAL
{
    /// <summary>
    /// 业务表（数据实体）管理
    /// </summary>
    public class DataEntityManager
    {
        /// <summary>
        /// 根据业务表ID创建数据实体
        /// </summary>
        /// <param name="dataEntityId">业务表ID</param>
        /// <param name="dbOperator">数据库操作类</param>
        public DataEntity CreateDataEntity(string dataEntityId, eDbOperator dbOperator)
        {
            DataTable dt = dbOperator.ExecuteTable("select ObjectID,PrimaryKey from _DataEntities where EntityID=@p0", dataEntityId);
            // An unknown ID gives an empty table, and Rows[0] then throws. If several rows match,
            // only the first one returned is used.
            return new DataEntity(dt.Rows[0]["ObjectID"].ToString(), dt.Rows[0]["PrimaryKey"].ToString(), dbOperator);
        }
    }
}
