/*
 * Uses a named system mutex to let only one instance run. If another process already owns it, that
 * instance's window is looked up by title, restored and brought to the front. The mutex is kept in
 * a static field that AlreadyRunning sets and Release reads.
 */
using System;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;

namespace Obtato.DataExportTool
{
    internal class StartupChecker
    {
        /// <summary>
        /// Kept in a static field so the named mutex stays alive, and owned, for as long as this
        /// process runs.
        /// </summary>
        private static Mutex mutex;
        private const string MutextName = "Obtato.DataExportTool.StartupMutext";

        private const string WindowTitle = "Contoso PC移行サポートツール";

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static bool AlreadyRunning()
        {
            try
            {
                bool isOwner;
                // Asks for initial ownership; isOwner comes back false when another process
                // already owns the name.
                mutex = new Mutex(true, MutextName, out isOwner);
                if (!isOwner)
                {
                    // A null class name matches any window with this exact title; if none is
                    // found, true is still returned.
                    var hWnd = FindWindow(null, WindowTitle);
                    if (hWnd != IntPtr.Zero)
                    {
                        ShowWindow(hWnd, 9); // SW_RESTORE
                        SetForegroundWindow(hWnd);
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                // Any failure here lets startup go on as if no other instance were running.
                return false;
            }
        }

        public static void Release()
        {
            if (mutex != null)
            {
                try
                {
                    // ReleaseMutex throws when this thread does not own the mutex, and the empty
                    // catch ignores that.
                    mutex.ReleaseMutex();
                }
                catch { }
            }
        }
    }
}
