using System;

namespace altaTec.Data
{
    /// <summary>
    /// 数据列类型
    /// </summary>
    public static class DataType
    {
        /// <summary>
        /// 字符串类型
        /// </summary>
        public static readonly Type String = typeof(string);
    }
}
