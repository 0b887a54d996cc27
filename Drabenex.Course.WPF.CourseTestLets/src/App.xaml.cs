/*
 * Reads the host's command-line arguments into AppUtil settings before the first window opens,
 * then always starts MaterialMainWindow.xaml after AppUtil.InitSkin. Arguments are rejoined with
 * single spaces and split on one separator into choose type, page width, page height and an
 * optional tip. Any exception the dispatcher does not handle ends the process at once.
 */
using System;
using System.Windows;

namespace Drabenex.Course.WPF.CourseTestLets
{
    /// <summary>
    /// App application logic
    /// </summary>
    public partial class App : Application
    {
    	private App()
        {
    		DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }
        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
        	System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    	
        protected override void OnStartup(StartupEventArgs e)
        {
            if(e.Args.Length>0)
            {
            	string strArg="";
            	foreach(string arg in e.Args)
            	{
            		strArg=strArg+arg+" ";
            	}
            	strArg=strArg.TrimEnd();
				string[] paraArr=strArg.Split(new char[]{'\x7c'});
                // At least three parts are required; fewer make these indexes throw.
                AppUtil.ApImageChooseType=paraArr[0];
                AppUtil.PageWidth=paraArr[1];
                AppUtil.PageHeight=paraArr[2];
				if (paraArr.Length>3)
				{
					AppUtil.ApImageTip = paraArr[3];
				}
                // Width 1024 and height 768 give horizontal; equal sizes give vertical.
                // Non-numeric sizes make Convert.ToInt32 throw.
                if (Convert.ToInt32(AppUtil.PageWidth) > Convert.ToInt32(AppUtil.PageHeight))
                {
                    AppUtil.IsHorizontal = true;
                }
                else
                {
                    AppUtil.IsHorizontal = false;
                }

                Current.StartupUri = new Uri("MaterialMainWindow.xaml", UriKind.RelativeOrAbsolute);
            }
            else
            {
                AppUtil.IsHorizontal = false;
                Current.StartupUri = new Uri("MaterialMainWindow.xaml", UriKind.RelativeOrAbsolute);
            }
            AppUtil.InitSkin();
            base.OnStartup(e);
        }
    }
}
