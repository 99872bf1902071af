/*
 * Controls the application's lifetime. At startup it hooks the unhandled-exception handlers, then
 * stops if StartupChecker.AlreadyRunning() returns true. Every unhandled exception, on the UI
 * thread or any other thread, goes through WriteLog, which tells the user, logs the error and
 * shuts the application down. On exit it logs, disposes the shared MainModel instance and calls
 * StartupChecker.Release.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Obtato.DataExportTool.Loggers;
using Obtato.DataExportTool.Models;

namespace Obtato.DataExportTool
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            ShutdownMode = ShutdownMode.OnLastWindowClose;

            // The AppDomain handler receives exceptions from any thread, and the Dispatcher
            // handler receives those from the UI thread; both are registered before the instance
            // check.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            if (StartupChecker.AlreadyRunning())
            {
                Shutdown();
                // Returning here skips base.OnStartup, so Startup event handlers never run.
                return;
            }

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            var logger = new Logger();
            logger.Info("アプリケーションを終了します。");

            MainModel.Instance.Dispose();

            StartupChecker.Release();

            base.OnExit(e);
        }

        /// <summary>
        /// 未処理の例外発生時
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            WriteLog(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// 未処理の例外発生時
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            WriteLog(e.Exception);
        }

        /// <summary>
        /// 未処理の例外発生時に、ログを出力する
        /// </summary>
        private void WriteLog(Exception ex)
        {
            // The message box blocks until the user clicks OK, so the log entry is written only
            // after that.
            MessageBox.Show("予期せぬエラーが発生したため、アプリケーションを終了します。", "予期せぬエラー", MessageBoxButton.OK, MessageBoxImage.Error);

            var logger = new Logger();

            logger.Error(MaintenanceCode.Application, "アプリケーションで未処理の例外が発生しました。", ex);

            Thread.Sleep(1000);

            // バックグラウンドスレッドで発生した場合も UI スレッドで終了する
            Dispatcher.Invoke(() => Shutdown());
        }
    }
}
