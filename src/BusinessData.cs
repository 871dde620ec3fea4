/*
 * Reads and writes single records of one business table described by a DataEntity. It builds
 * parameterized SQL from the entity's table name (ObjectID), its key column and its base query
 * (Sql), and runs that SQL on the entity's own DbOperator.
 */
using System.Collections.Generic;
using System.Data;
using altaTec.Design;

namespace altaTec.DAL
{
    /// <summary>
    /// 业务表数据
    /// </summary>
    public class BusinessData
    {
        /// <summary>
        /// 业务表
        /// </summary>
        private DataEntity entity;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="entity">业务表</param>
        public BusinessData(DataEntity entity)
        {
            this.entity = entity;
        }

        /// <summary>
        /// 以新的GUID为主键，把表的第一行插入业务表
        /// </summary>
        /// <param name="table">数据</param>
        /// <returns>新记录的主键</returns>
        public string AddNewRow(DataTable table)
        {
            // The key column always comes first, with @p0 bound to a new GUID. Each column of the
            // table then adds its name and the next @pN. For columns Applicant and Amount and key
            // ID, the SQL is (ID,Applicant,Amount) values (@p0,@p1,@p2). Only the first row is
            // read, so the table needs at least one row.
            string recordId = Helper.GetGuid();
            List<object> values = new List<object>();
            values.Add(recordId);
            string columns = entity.GetRealPrimaryKey();
            string parameters = "@p0";
            foreach (DataColumn column in table.Columns)
            {
                columns += "," + column.ColumnName;
                // values.Count is read before the Add, so N equals the position the value takes in
                // the parameter array.
                parameters += ",@p" + values.Count;
                values.Add(table.Rows[0][column]);
            }
            entity.DbOperator.ExecuteNonQuery("insert into " + entity.ObjectID + " (" + columns + ") values (" + parameters + ")", values.ToArray());
            return recordId;
        }

        /// <summary>
        /// 取主键为recordId的业务记录
        /// </summary>
        /// <param name="recordId">记录ID</param>
        public DataTable GetDataTable(string recordId)
        {
            // A where clause is appended directly after entity.Sql, so that query has to end where
            // a where clause can follow. The record id is bound as @p0.
            return entity.DbOperator.ExecuteTable(entity.Sql + " where " + entity.GetRealPrimaryKey() + "=@p0", recordId);
        }
    }
}
