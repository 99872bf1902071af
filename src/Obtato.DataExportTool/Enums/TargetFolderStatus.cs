namespace Obtato.DataExportTool.Enums
{
	/// <summary>
	/// ObtatoDriveへのバックアップデータ送信結果
	/// </summary>
	public enum TargetFolderStatus
	{
		/// <summary>
		/// 成功
		/// </summary>
		Success = 0,

		/// <summary>
		/// 使用可能なお客様番号が存在しない
		/// </summary>
		NotFoundCustomerNo = 1,

		/// <summary>
		/// 容量不足
		/// </summary>
		OutOfSpace = 2,

		/// <summary>
		/// 失敗
		/// </summary>
		Error = 3,
	}
}
