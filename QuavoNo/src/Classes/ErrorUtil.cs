/*
 * Writes error text to a log file in the user's Documents folder. The Exception overload builds a
 * sectioned report of the time, assembly name, system values, message and stack trace, then hands
 * it to the string overload. The string overload creates the KeLogs folder if needed and adds the
 * text to a file named from AppUtil.LogFileName. Failures inside either method are caught and
 * dropped, so writing a log does not raise an exception to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Resources;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Browser;
using System.IO;
using Drabenex.Course.Publish.Classes;

namespace QuavoNo.Classes
{
    public class ErrorUtil
    {
        /// <summary>
        /// 保存错误到本地
        /// </summary>
        public static void SaveErrorToLocal(string message)
        {
            // Any exception from creating the folder, opening the file or writing is caught below
            // and discarded, so a failed log write is silent.
            try
            {
                string folder = "KeLogs";
                // The path is joined with backslashes, so it takes the Windows form
                // Documents\KeLogs\.
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\" + folder + "\\";
                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }
                // Every call uses AppUtil.LogFileName plus ".log", so repeated calls add to the
                // same file for as long as that name stays the same.
                folderPath = folderPath + "\\" + AppUtil.LogFileName + ".log";
                Stream logFile = null;
                if (File.Exists(folderPath))
                {
                    // Append starts writing at the end of the file, so earlier entries are kept.
                    logFile = new FileStream(folderPath, FileMode.Append);
                }
                else
                {
                    logFile = new FileStream(folderPath, FileMode.OpenOrCreate);
                }
                if (logFile != null)
                {
                    // Disposing the stream closes the file in every case. When message is null or
                    // empty, the file is still opened or created, but nothing is written.
                    using (logFile)
                    {
                        if (!string.IsNullOrEmpty(message))
                        {
                            using (StreamWriter sw = new StreamWriter(logFile))
                            {
                                // WriteLine adds a line break after the message, and disposing the
                                // writer flushes the text to the file.
                                sw.WriteLine(message);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 保存错误到本地
        /// </summary>
        /// <param name="exceptionObject">错误内容</param>
        public static void SaveErrorToLocal(Exception exceptionObject)
        {
            // A null exception writes nothing at all.
            if (exceptionObject != null)
            {
                string logString = string.Empty;
                // 记录一些系统相关信息
                try
                {
                    logString += "----------------------------------------------\r\n";
                    logString += "[日志生成时间]\r\n";
                    logString += "----------------------------------------------\r\n";
                    // Month and day have no leading zero, and hours use a 24-hour clock.
                    logString += DateTime.Now.ToString("yyyy-M-d HH:mm:ss") + "\r\n";
                    // 记录程序集相关信息
                    logString += "----------------------------------------------\r\n";
                    logString += "[程序集信息]\r\n";
                    logString += "----------------------------------------------\r\n";
                    logString += "程序集全名称：" + System.Reflection.Assembly.GetExecutingAssembly().FullName + "\r\n";

                    // 记录系统相关信息
                    logString += "----------------------------------------------\r\n";
                    logString += "[系统信息]\r\n";
                    logString += "----------------------------------------------\r\n";
                    logString += "操作系统版本号：" + Environment.OSVersion + "\r\n";
                    // Environment.TickCount is the number of milliseconds since the system
                    // started, written as a raw number.
                    logString += "系统运行时间：" + Environment.TickCount + "\r\n";
                    logString += "CPU数量：" + Environment.ProcessorCount + "\r\n";
                    logString += "CLR版本号：" + Environment.Version + "\r\n";
                    logString += "CLR是否正在卸载或关闭：" + Environment.HasShutdownStarted.ToString() + "\r\n";
                    logString += "进程退出代码：" + Environment.ExitCode + "\r\n";
                    // If reading CurrentDirectory throws, this inner catch skips only that line,
                    // so the error sections below are still added.
                    try
                    {
                        logString += "当前工作目录路径：" + Environment.CurrentDirectory + "\r\n";
                    }
                    catch
                    {
                    }

                    // 记录异常对象相关信息
                    logString += "----------------------------------------------\r\n";
                    logString += "[错误信息]\r\n";
                    logString += "----------------------------------------------\r\n";
                    logString += exceptionObject.Message + "\r\n";

                    logString += "----------------------------------------------\r\n";
                    logString += "[错误堆栈]\r\n";
                    logString += "----------------------------------------------\r\n";
                    // If StackTrace is null, string concatenation treats it as empty, so this
                    // section holds only a blank line.
                    logString += exceptionObject.StackTrace + "\r\n";
                }
                catch
                {
                }
                // This runs after the try block, so if any step above failed, the text gathered up
                // to that point is still written.
                SaveErrorToLocal(logString);
            }
        }
    }
}
