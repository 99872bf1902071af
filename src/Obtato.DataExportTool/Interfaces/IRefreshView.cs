namespace Obtato.DataExportTool.Interfaces
{
	/// <summary>
	/// 画面の再描画を行うクラス
	/// </summary>
	public interface IRefreshView
	{
		#region - Methods -

		/// <summary>
		/// 再描画処理
		/// </summary>
		void Refresh();

		#endregion
	}
}
