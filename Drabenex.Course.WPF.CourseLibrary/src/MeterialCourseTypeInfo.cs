/*
 * Holds the data for one course type: id, module, name and code. Each is a string property over a
 * private field, with no checks, so any value, including null, is stored and returned as given.
 */
namespace Drabenex.Course.WPF.CourseLibrary
{
    public class MeterialCourseTypeInfo
    {
        /// <summary>
        /// id
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 模块
        /// </summary>
        public string Module
        {
            get { return module; }
            set { module = value; }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 编码
        /// </summary>
        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        /// <summary>
        /// All four fields stay null until their property is set.
        /// </summary>
        private string id;
        private string module;
        private string name;
        private string code;
    }
}
