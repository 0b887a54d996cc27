using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Resources;
using System.Linq.Expressions;
using QuavoNo.SystemServices;

namespace QuavoNo.Classes
{
    /// <summary>
    /// 邮件工具类
    /// </summary>
    public class MailUtil
    {
        /// <summary>
        /// This body is empty, so a call sends no mail and has no effect.
        /// </summary>
        public static void SendErrorMail(string title, string message)
        {
        }
    }
}
