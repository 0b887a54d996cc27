/*
 * Each access decodes the embedded close.png into a new Bitmap, which the caller then owns.
 */
using System.Drawing;

namespace ZAliyunTool.Properties
{
    /// <summary>
    /// 窗体用到的图片资源
    /// </summary>
    internal class Resources
    {
        internal static Bitmap close
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("ZAliyunTool.Properties.close.png")); }
        }
    }
}
