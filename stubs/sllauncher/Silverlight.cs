/*
 * Plain stand-in for the Silverlight 5 runtime and its out-of-browser launcher sllauncher.exe,
 * which can't be had here. It holds only the System.Windows members that QuavoNo calls, renders
 * nothing, and runs the app's UI thread as a queue of work:
 *
 *     mono sllauncher.exe QuavoNo.dll "key=value,key=value"
 *
 * loads the app, hands it the InitParams, raises Startup, and runs until the main window is closed
 * or standard input ends; then it raises Exit. An exception that escapes the UI thread's work goes
 * to Application.UnhandledException, as in Silverlight. The endpoints of the app's service
 * references are read from ServiceReferences.ClientConfig beside the app. Message boxes are
 * written to standard output and answered OK. There is no browser page, so HtmlPage.Window
 * throws, as it does out of the browser.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public delegate void CheckAndDownloadUpdateCompletedEventHandler(object sender, CheckAndDownloadUpdateCompletedEventArgs e);

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class CheckAndDownloadUpdateCompletedEventArgs : EventArgs
    {
        public bool UpdateAvailable { get; internal set; }
        public Exception Error { get; internal set; }
    }

    public class SilverlightHost
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }
    }

    public class UIElement : DependencyObject
    {
    }

    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    public class Window : DependencyObject
    {
        public string Title { get; set; }
        public WindowState WindowState { get; set; }

        /// <summary>关闭主窗口即结束应用程序</summary>
        public void Close()
        {
            Dispatcher.Shutdown();
        }
    }

    public class ResourceDictionary
    {
        private readonly Collection<ResourceDictionary> mergedDictionaries = new Collection<ResourceDictionary>();

        public Collection<ResourceDictionary> MergedDictionaries
        {
            get { return mergedDictionaries; }
        }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[MessageBox] " + caption + "\n" + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    /// <summary>
    /// 程序集部件：读入的程序集在运行库按名称找它时才装入
    /// </summary>
    public class AssemblyPart
    {
        private static readonly List<byte[]> parts = new List<byte[]>();

        static AssemblyPart()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                foreach (var image in parts)
                {
                    try
                    {
                        var assembly = Assembly.Load(image);
                        if (assembly.FullName == args.Name)
                        {
                            return assembly;
                        }
                    }
                    catch (Exception)
                    {
                        // 不是程序集的文件（如空文件）跳过：.NET 报 BadImageFormatException，Mono 报 OutOfMemoryException
                    }
                }
                return null;
            };
        }

        public Assembly Load(Stream assemblyStream)
        {
            var image = new MemoryStream();
            assemblyStream.CopyTo(image);
            parts.Add(image.ToArray());
            // Returns null, while Silverlight's AssemblyPart.Load returns the loaded assembly;
            // here the bytes are only stored, and loaded when the runtime resolves an assembly by
            // that exact full name.
            return null;
        }
    }

    public class Application
    {
        internal static IDictionary<string, string> StartInitParams = new Dictionary<string, string>();

        public Application()
        {
            Current = this;
            Host = new SilverlightHost { InitParams = StartInitParams };
            MainWindow = new Window();
            Resources = new ResourceDictionary();
        }

        public static Application Current { get; private set; }
        public SilverlightHost Host { get; private set; }
        public UIElement RootVisual { get; set; }
        public Window MainWindow { get; private set; }
        public ResourceDictionary Resources { get; private set; }

        public bool IsRunningOutOfBrowser
        {
            // Fixed true here; in Silverlight it is true only while the app runs out of the
            // browser.
            get { return true; }
        }

        public bool HasElevatedPermissions
        {
            // Fixed true; Silverlight reports true only for an out-of-browser app installed with
            // elevated trust.
            get { return true; }
        }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event CheckAndDownloadUpdateCompletedEventHandler CheckAndDownloadUpdateCompleted;

        /// <summary>XAML 不在这里解析：没有界面可画</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
        }

        /// <summary>没有更新服务器：报告没有新版本</summary>
        public void CheckAndDownloadUpdateAsync()
        {
            Dispatcher.UI.BeginInvoke(() => CheckAndDownloadUpdateCompleted?.Invoke(this, new CheckAndDownloadUpdateCompletedEventArgs()));
        }

        private static int Main(string[] args)
        {
            var appAssembly = Path.GetFullPath(args[0]);
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                var appFolder = Path.GetDirectoryName(appAssembly);
                var setup = new AppDomainSetup { ApplicationBase = appFolder, ConfigurationFile = Path.Combine(appFolder, "ServiceReferences.ClientConfig") };
                return AppDomain.CreateDomain("app", null, setup).ExecuteAssembly(typeof(Application).Assembly.Location, args);
            }
            if (args.Length > 1)
            {
                StartInitParams = args[1].Split(',').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            }
            var dispatcher = Dispatcher.UI;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(dispatcher));
            var appType = Assembly.LoadFrom(appAssembly).GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
            var app = (Application)Activator.CreateInstance(appType);
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                dispatcher.BeginInvoke(() => app.MainWindow.Close());
            }) { IsBackground = true }.Start();
            dispatcher.BeginInvoke(() => app.Startup?.Invoke(app, new StartupEventArgs()));
            dispatcher.Run(ex =>
            {
                var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
                app.UnhandledException?.Invoke(app, e);
                if (!e.Handled)
                {
                    throw ex;
                }
            });
            app.Exit?.Invoke(app, EventArgs.Empty);
            return 0;
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// 界面线程的工作队列
    /// </summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public void BeginInvoke(Action a)
        {
            if (!queue.IsAddingCompleted)
            {
                queue.Add(a);
            }
        }

        internal void Shutdown()
        {
            queue.CompleteAdding();
        }

        internal void Run(Action<Exception> unhandled)
        {
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    unhandled(ex);
                }
            }
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Dispatcher.UI;
        private Timer timer;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            timer = new Timer(_ => dispatcher.BeginInvoke(() =>
            {
                if (timer != null)
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                }
            }), null, Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window
        {
            get { throw new InvalidOperationException("The HTML bridge is only available in a browser page."); }
        }
    }

    public sealed class HtmlWindow
    {
        private HtmlWindow()
        {
        }

        public void Navigate(Uri navigateToUri, string target)
        {
        }

        public object Eval(string code)
        {
            return null;
        }
    }
}

namespace System.Windows.Controls
{
    public class UserControl : UIElement
    {
    }
}

// QuavoNo 引入而不调用的 Silverlight 命名空间
namespace System.Windows.Documents { internal class Namespace { } }
namespace System.Windows.Ink { internal class Namespace { } }
namespace System.Windows.Media { internal class Namespace { } }
namespace System.Windows.Media.Animation { internal class Namespace { } }
namespace System.Windows.Shapes { internal class Namespace { } }
namespace System.Windows.Resources { internal class Namespace { } }
