using System;

namespace Obtato.DataExportTool.Interfaces
{
	/// <summary>
	/// アプリケーション用ロガー
	/// </summary>
	public interface IDataExportToolLogger
	{
		#region - Methods -

		/// <summary>
		/// ログレベル：ERRORのログ出力
		/// </summary>
		/// <param name="code">メンテナンスコード</param>
		/// <param name="message">メッセージ</param>
		void Error(IMaintenanceCode code, string message);

		/// <summary>
		/// ログレベル：ERRORのログ出力
		/// </summary>
		/// <param name="code">メンテナンスコード</param>
		/// <param name="message">メッセージ</param>
		/// <param name="e">例外</param>
		void Error(IMaintenanceCode code, string message, Exception e);

		/// <summary>
		/// ログレベル：INFOのログ出力
		/// </summary>
		/// <param name="code">メンテナンスコード</param>
		/// <param name="message">メッセージ</param>
		void Info(IMaintenanceCode code, string message);

		/// <summary>
		/// ログレベル：DEBUGのログ出力
		/// </summary>
		/// <param name="message">メッセージ</param>
		void Debug(string message);

		#endregion
	}
}
