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
        /// Sends the mail through the system service. The call returns before the service answers.
        /// </summary>
        public static void SendErrorMail(string title, string message)
        {
            SystemServiceClient client = new SystemServiceClient();
            client.SendErrorMailAsync(new UserContext(), title, message);
        }
    }
}
