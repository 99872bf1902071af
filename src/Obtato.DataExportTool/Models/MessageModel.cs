/*
 * Shows modal warning boxes owned by the application's main window through one shared instance. It
 * must run on the UI thread, since it reads Application.Current.MainWindow.
 */
namespace Obtato.DataExportTool.Models
{
    using System.Windows;

    /// <summary>
    /// メッセージの表示
    /// </summary>
    internal class MessageModel
    {
        /// <summary>
        /// インスタンス
        /// </summary>
        public static MessageModel Instance { get; } = new MessageModel();

        /// <summary>
        /// メインウィンドウの上に警告メッセージを表示する
        /// </summary>
        /// <param name="message">メッセージ</param>
        public void ShowWarningMessage(string message)
        {
            MessageBox.Show(Application.Current.MainWindow, message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
