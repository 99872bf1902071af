/*
 * Writes the current user's roaming application data folder into a log4net pattern, such as a log
 * file path. When that folder comes back empty and the process runs as LocalSystem, the
 * machine-wide common application data folder is written instead; otherwise nothing is written.
 */
using log4net.Util;
using System;
using System.IO;
using System.Security.Principal;

namespace Obtato.DataExportTool.Loggers
{
	/// <summary>
	/// 展開先パス生成用のパターン変換クラス
	/// </summary>
	public class ApplicationDataFolderPatternConverter
		: PatternConverter
	{
		#region - Protected Methods -

		/// <summary>
		/// ログファイルの展開先パスの生成
		/// </summary>
		/// <param name="writer">出力先ライター</param>
		/// <param name="state">ログ出力状況</param>
		protected override void Convert(TextWriter writer, object state)
		{
			string sAppDataFolder = System.Environment.GetFolderPath(
				Environment.SpecialFolder.ApplicationData
			);

			if (!string.IsNullOrEmpty(sAppDataFolder))
			{
				writer.Write(sAppDataFolder);
				return;
			}

			try
			{
				// Any exception from the identity lookup is swallowed and leaves the output empty.
				using (WindowsIdentity ci = WindowsIdentity.GetCurrent())
				{
					if ((ci != null) && ci.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
					{
						string sShareFolder = System.Environment.GetFolderPath(
							Environment.SpecialFolder.CommonApplicationData
						);

						writer.Write(sShareFolder);
					}
				}
			}
			catch
			{

			}
		}

		#endregion
	}
}
