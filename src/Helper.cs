/*
 * Small string helpers: one makes a new GUID string, and two split a tag written as
 * Function(params) into its function name and its parameter text.
 */
using System;

namespace altaTec.DAL
{
    /// <summary>
    /// 通用帮助方法
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// 生成新的GUID字符串
        /// </summary>
        public static string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 取标签 Function(params) 的函数名：“(”之前的文本，无“(”时为整个标签
        /// </summary>
        public static string GetTagFunction(string tag)
        {
            int index = tag.IndexOf("(");
            // For example, "deptid(科室)" gives the function "deptid", while "creatorid" has no "("
            // and is returned whole.
            return index == -1 ? tag : tag.Substring(0, index);
        }

        /// <summary>
        /// 取标签 Function(params) 的参数：括号之间的文本，无“(”时为null
        /// </summary>
        public static string GetTagParas(string tag)
        {
            int index = tag.IndexOf("(");
            if (index == -1) return null;
            // The parameters end at the first ")" in the tag. So "deptid(科室)" gives "科室", and
            // "creatorid" gives null.
            return tag.Substring(index + 1, tag.IndexOf(")") - index - 1);
        }
    }
}
