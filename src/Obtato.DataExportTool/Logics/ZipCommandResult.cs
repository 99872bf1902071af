namespace Obtato.DataExportTool.Logics
{
    /// <summary>
    /// ZIPアーカイブ作成・解凍の操作結果を格納します。
    /// </summary>
    internal struct ZipCommandResult
    {
        /// <summary>
        /// 成功フラグを取得または設定する。
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// ZIPファイルのパスを取得または設定する。
        /// </summary>
        public string ZipFilePath { get; set; }

        /// <summary>
        /// エラーメッセージを取得または設定する。
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 内容を設定して構造体を作成する。
        /// </summary>
        /// <param name="isSuccess">成功フラグ。</param>
        /// <param name="message">エラーメッセージ。</param>
        /// <param name="zipFilePath">ZIPファイルのパス。</param>
        /// <returns>作成された構造体。</returns>
        public static ZipCommandResult Create(bool isSuccess = true, string message = "", string zipFilePath = "")
        {
            return new ZipCommandResult { IsSuccess = isSuccess, Message = message, ZipFilePath = zipFilePath };
        }
    }
}
