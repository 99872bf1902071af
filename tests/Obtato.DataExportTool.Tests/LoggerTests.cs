/*
 * Checks that Logger writes an error entry to a file under the user's ApplicationData folder, in
 * Obtato\DataExportTool\Logs, named after the current process. The test logs one error with an
 * exception, opens that file and looks for the level, the code, the message and the exception
 * text.
 */
using System;
using System.Diagnostics;
using System.IO;
using Obtato.DataExportTool.Loggers;
using Xunit;

namespace Obtato.DataExportTool.Tests
{
    /// <summary>
    /// 埋め込みのログ設定によるログ出力
    /// </summary>
    public class LoggerTests
    {
        [Fact]
        public void Logger_WritesToFileUnderApplicationDataNamedAfterProcess()
        {
            // A new GUID makes the message unique, so text left in the same log file by earlier
            // runs cannot satisfy the assertions.
            string message = "未処理の例外 " + Guid.NewGuid();

            new Logger().Error(MaintenanceCode.Application, message, new InvalidOperationException("原因"));

            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Obtato", "DataExportTool", "Logs", Process.GetCurrentProcess().ProcessName + ".log");
            // FileShare.ReadWrite allows the file to be opened even if the logger still has it
            // open for writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string log = reader.ReadToEnd();
                // The expected text puts the level first, then the code written for
                // MaintenanceCode.Application in brackets, then the message.
                Assert.Contains("ERROR [10000] " + message, log);
                // The exception's message must also be written to the log.
                Assert.Contains("原因", log);
            }
        }
    }
}
