/*
 * A plain data holder pairing a user's ID and name. GetExecutors returns lists of it in the
 * example and the tests.
 */
namespace altaTec.Design
{
    /// <summary>
    /// 用户
    /// </summary>
    public class User
    {
        private string id;
        private string name;

        /// <summary>
        /// 用户ID
        /// </summary>
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
