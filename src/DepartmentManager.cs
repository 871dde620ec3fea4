namespace altaTec.Organization
{
    /// <summary>
    /// 部门管理；工作流只构造它，未调用其它成员
    /// </summary>
    public class DepartmentManager
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="key">工作流传入空串</param>
        public DepartmentManager(string key)
        {
        }
    }
}
