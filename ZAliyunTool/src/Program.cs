/*
 * Sets visual styles and GDI text rendering before any form exists, as WinForms requires, then
 * runs the upload form until it closes.
 */
using System;
using System.Windows.Forms;

namespace ZAliyunTool
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点：参数原样交给上传窗体
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormServerFilterFiles2(args));
        }
    }
}
