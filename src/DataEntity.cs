/*
 * Holds a business table's name, its primary-key column and the database operator passed to the
 * constructor. None of them can be changed after construction. Sql derives a select-all query from
 * the table name.
 */
using altaTec.Data;

namespace altaTec.Design
{
    /// <summary>
    /// 业务表（数据实体）
    /// </summary>
    public class DataEntity
    {
        private string objectId;
        private string primaryKey;
        private eDbOperator dbOperator;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="objectId">业务表名</param>
        /// <param name="primaryKey">主键列</param>
        /// <param name="dbOperator">数据库操作类</param>
        public DataEntity(string objectId, string primaryKey, eDbOperator dbOperator)
        {
            this.objectId = objectId;
            this.primaryKey = primaryKey;
            this.dbOperator = dbOperator;
        }

        /// <summary>
        /// 业务表名
        /// </summary>
        public string ObjectID
        {
            get { return objectId; }
        }

        /// <summary>
        /// 查询业务表的SQL
        /// </summary>
        public string Sql
        {
            // For objectId "Orders" this yields "select * from Orders". The name is concatenated
            // as given, so it must already be a usable table identifier.
            get { return "select * from " + objectId; }
        }

        /// <summary>
        /// 创建实体时的数据库操作类
        /// </summary>
        public eDbOperator DbOperator
        {
            get { return dbOperator; }
        }

        /// <summary>
        /// 业务表的主键列
        /// </summary>
        public string GetRealPrimaryKey()
        {
            // Returns the constructor's primaryKey value unchanged.
            return primaryKey;
        }
    }
}
