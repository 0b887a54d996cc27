/*
 * Plain data holder for a local image category with five string properties, each backed by a
 * private field with no checks.
 */
namespace Drabenex.Course.WPF.MaterialLibrary
{
    public class MeterialImageTypeInfo
    {
        private string id;

        private string module;

        private string name;

        private string code;

        private string path;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Module
        {
            get { return module; }
            set { module = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The local image list uses Code as the category's folder path: it filters files by this
        /// prefix and compares it with the common material path.
        /// </summary>
        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }
    }
}
