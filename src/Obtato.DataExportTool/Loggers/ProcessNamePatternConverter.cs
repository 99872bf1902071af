/*
 * Writes the name of the running process (the executable name without its extension) into a
 * log4net pattern, such as a log file name.
 */
using log4net.Util;
using System;
using System.Diagnostics;
using System.IO;

namespace Obtato.DataExportTool.Loggers
{
	/// <summary>
	/// プロセス名生成用のパターン変換クラス
	/// </summary>
	public class ProcessNamePatternConverter
		: PatternConverter
	{
		#region - Protected Methods -

		/// <summary>
		/// ログ出力先プロセス名の生成
		/// </summary>
		/// <param name="writer">出力先ライター</param>
		/// <param name="state">ログ出力状況</param>
		protected override void Convert(TextWriter writer, object state)
		{
			// A new Process object is fetched on each conversion and disposed right after.
			using (Process process = Process.GetCurrentProcess())
			{
				writer.Write(process.ProcessName);
			}
		}

		#endregion
	}
}
