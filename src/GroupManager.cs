/*
 * Finds which of a user's departments has a given department type by joining _User_Dept_Cache
 * membership rows to _Departments on DeptID. The queries go through an eDbOperator created from
 * the static DefaultConnection when the manager is constructed.
 */
using System.Data;
using altaTec.Data;

namespace altaTec.DAL
{
    /// <summary>
    /// 用户组（部门）管理
    /// </summary>
    public class GroupManager
    {
        /// <summary>
        /// 数据库操作类
        /// </summary>
        private eDbOperator dbOperator = new eDbOperator();

        /// <summary>
        /// 取用户所属部门中指定类型的部门ID，没有时为null
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="typeName">部门类型名</param>
        public string GetUserGroupIDByTypeName(string userId, string typeName)
        {
            DataTable dt = dbOperator.ExecuteTable("select a.DeptID from _User_Dept_Cache a,_Departments b"
                + " where a.DeptID=b.DeptID and a.UserID=@p0 and b.TypeName=@p1", userId, typeName);
            // If the user is in several departments of that type, the first row the database
            // returns wins. In the executor tests, U3 is in D1 of type 科室 and D2 of type 处室, so
            // each type yields one id.
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0].ToString();
        }
    }
}
