/*
 * Runs at application startup. It brings stored user settings forward from an earlier version once
 * and applies the saved language. Then, if another process with the same name is running, it
 * restores and raises that process's main window and shuts this instance down.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using Resource.Utility;

namespace TimeConfigTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const Int32 SW_SHOWNORMAL = 1;

        [DllImport("User32.dll")]
        private static extern int ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        [DllImport("User32.dll")]
        private static extern Boolean SetForegroundWindow(IntPtr hWnd);

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //更新処理の実行判定
            if (Resource.Properties.Settings.Default.IsVersionUpDone == false)
            {
                //更新(古い物を引継ぎ最新化)
                Resource.Properties.Settings.Default.Upgrade();
                //更新確定
                Resource.Properties.Settings.Default.IsVersionUpDone = true;
                //更新設定を保存
                Resource.Properties.Settings.Default.Save();
            }

            //設定ファイルの世界設定で言語初期化
            ResourceService.Current.ChangeCulture(Resource.Properties.Settings.Default.Language);

            var CurrentProcess = Process.GetCurrentProcess();
            var Processes = Process.GetProcessesByName(CurrentProcess.ProcessName);
            foreach (var P in Processes)
            {
                // The current process also matches by name, so it is skipped by Id; for any other
                // match its main window is restored and brought forward, and this instance is
                // asked to shut down.
                if (P.Id != CurrentProcess.Id)
                {
                    ShowWindow(P.MainWindowHandle, SW_SHOWNORMAL);
                    SetForegroundWindow(P.MainWindowHandle);

                    this.Shutdown();
                }
            }
        }
    }
}
