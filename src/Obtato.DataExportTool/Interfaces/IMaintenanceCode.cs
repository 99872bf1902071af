namespace Obtato.DataExportTool.Interfaces
{
	/// <summary>
	/// ログに出力するメンテナンスコード
	/// </summary>
	public interface IMaintenanceCode
	{
		#region - Properties -

		/// <summary>
		/// メインコード
		/// </summary>
		int MainCode { get; }

		/// <summary>
		/// サブコード（0 の場合は出力しない）
		/// </summary>
		int SubCode { get; }

		#endregion
	}
}
