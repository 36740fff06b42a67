/*
 * Merges a language-specific resource dictionary into the application resources at startup, and
 * keeps the process running after exceptions on the UI thread. DoEvents lets a long operation on
 * the UI thread flush work already waiting in the dispatcher queue.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Tvsu.Nls;

namespace Tvsukernel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF from shutting the application down, and the
            // exception is otherwise dropped.
            e.Handled = true;
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            LoadLanguage();
        }

        private void LoadLanguage()
        {
            ResourceDictionary dict = null;
            try
            {
                String currentLanguage = NlsResources.Instance.ActiveLanguage;
                // Only "CHS" and "KO", in any case, pick a dictionary. Any other value, or any
                // exception such as a null language or a missing XAML file, leaves dict null and
                // the App.xaml resources unchanged.
                if (currentLanguage.ToUpper() == "CHS")
                {
                    dict =
                    Application.LoadComponent(new System.Uri("ZH-CN.xaml", System.UriKind.Relative))
                        as ResourceDictionary;
                }
                else if (currentLanguage.ToUpper() == "KO")
                {
                    dict =
                    Application.LoadComponent(new System.Uri("KO.xaml", System.UriKind.Relative))
                        as ResourceDictionary;
                }
            }
            catch
            {
            }

            if (dict != null)
                Resources.MergedDictionaries.Add(dict);
        }

        static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // ExitFrame is queued at Background priority, below input and render. The nested loop
            // started by PushFrame therefore runs the higher-priority work already queued first;
            // then ExitFrame clears Continue and PushFrame returns.
            DispatcherOperation exitOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                exitFrameCallback, frame);

            Dispatcher.PushFrame(frame);

            // If the frame ended before ExitFrame ran, the queued operation is aborted so it can't
            // fire later.
            if (exitOperation.Status != DispatcherOperationStatus.Completed)
            {
                exitOperation.Abort();
            }
        }
        private static object ExitFrame(object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            frame.Continue = false;
            return null;
        }
    }
}
