/*
 * Writes application log entries through log4net at five levels, each message prefixed with a
 * bracketed maintenance code. Every public method builds the text with BuildLogString and passes
 * it to WriteLog inside a try block that swallows failures, so logging errors do not reach
 * callers. The log4net logger is fetched lazily once and kept in a static field shared by all
 * instances. MaintenanceCode holds the main code and optional sub code shown in the prefix.
 */
using log4net;
using System;
using System.Reflection;
using Obtato.DataExportTool.Interfaces;

namespace Obtato.DataExportTool.Loggers
{
	/// <summary>
	/// アプリケーション用ログロガークラス
	/// </summary>
	public class Logger
		: ConfiguredLogger, IDataExportToolLogger
	{
		/// <summary>
		/// Shared instance. Because _logger is static, it writes through the same log4net logger as
		/// any other Logger.
		/// </summary>
		public static IDataExportToolLogger Default { get; } = new Logger();

		#region - Constructor -

		/// <summary>
		/// クラス インスタンスを初期化する
		/// </summary>
		public Logger()
		{
		}

		#endregion

		#region - Private Members -

		/// <summary>
		/// デバッグ用ログロガー名
		/// </summary>
		private const string DebugLoggerName = "Obtato.DataExportTool.Loggers.Debug";

		/// <summary>
		/// リリース用ログロガー名
		/// </summary>
		private const string ReleaseLoggerName = "Obtato.DataExportTool.Loggers.Release";

		/// <summary>
		/// ロガー
		/// </summary>
		private static log4net.Core.ILogger _logger;

		/// <summary>
		/// ロガー
		/// </summary>
		protected log4net.Core.ILogger LoggerCore
		{
			// Looks up the release-named logger on first use and caches it in the static field, so
			// later calls skip the LoggerManager lookup.
			get
			{
				if (_logger != null)
				{
					return _logger;
				}

				_logger = log4net.Core.LoggerManager.GetLogger(
					Assembly.GetCallingAssembly(),
					ReleaseLoggerName
				);

				return _logger;
			}
		}

		/// <summary>
		/// ログ書込
		/// </summary>
		/// <param name="level">ログレベル</param>
		/// <param name="message">メッセージ</param>
		private void WriteLog(log4net.Core.Level level, string message)
		{
			// If no logger is available, the entry is dropped silently.
			if (LoggerCore is null)
			{
				return;
			}

			// Passing GetType() as the stack boundary lets log4net find the calling frame above
			// this class when it records location info.
			LoggerCore.Log(
				GetType(),
				level,
				message,
				null
			);
		}

		/// <summary>
		/// ログ書込
		/// </summary>
		/// <param name="level">ログレベル</param>
		/// <param name="message">メッセージ</param>
		/// <param name="ex">例外</param>
		private void WriteLog(log4net.Core.Level level, string message, Exception ex)
		{
			if (LoggerCore is null)
			{
				return;
			}

			// Same as the overload above, but hands the exception to log4net so its details are
			// written with the entry.
			LoggerCore.Log(
				GetType(),
				level,
				message,
				ex
			);
		}

		#endregion

		#region - Public Methods -

		/// <summary>
		/// ログレベル：FATALのログ出力
		/// </summary>
		/// <param name="message">メッセージ</param>
		public void Fatal(string message)
		{
			// Empty has MainCode 0 and SubCode 0, so the entry reads "[0] message".
			Fatal(MaintenanceCode.Empty, message);
		}

		public void Fatal(IMaintenanceCode code, string message)
		{
			// Any failure while formatting or writing is swallowed, so a logging problem never
			// propagates to the caller.
			try
			{
				WriteLog(
					log4net.Core.Level.Fatal,
					BuildLogString(code, message)
				);
			}
			catch
			{
			}
		}

		public void Fatal(IMaintenanceCode code, string message, Exception e)
		{
			try
			{
				WriteLog(
					log4net.Core.Level.Fatal,
					BuildLogString(code, message),
					e
				);
			}
			catch
			{
			}
		}

		/// <summary>
		/// ログレベル：ERRORのログ出力
		/// </summary>
		/// <param name="message">メッセージ</param>
		public void Error(string message)
		{
			Error(MaintenanceCode.Empty, message);
		}

		public void Error(IMaintenanceCode code, string message)
		{
			try
			{
				WriteLog(
					log4net.Core.Level.Error,
					BuildLogString(code, message)
				);
			}
			catch
			{
			}
		}

		public void Error(IMaintenanceCode code, string message, Exception e)
		{
			try
			{
				WriteLog(
					log4net.Core.Level.Error,
					BuildLogString(code, message),
					e
				);
			}
			catch
			{
			}
		}

		/// <summary>
		/// ログレベル：WARNのログ出力
		/// </summary>
		/// <param name="message">メッセージ</param>
		public void Warn(string message)
		{
			Warn(MaintenanceCode.Empty, message);
		}

		public void Warn(IMaintenanceCode code, string message)
		{
			try
			{
				WriteLog(
					log4net.Core.Level.Warn,
					BuildLogString(code, message)
				);
			}
			catch
			{
			}
		}

		public void Warn(IMaintenanceCode code, string message, Exception e)
		{
			try
			{
				WriteLog(
					log4net.Core.Level.Warn,
					BuildLogString(code, message),
					e
				);
			}
			catch
			{
			}
		}

		/// <summary>
		/// ログレベル：INFOのログ出力
		/// </summary>
		/// <param name="message">メッセージ</param>
		public void Info(string message)
		{
			Info(MaintenanceCode.Empty, message);
		}

		public void Info(IMaintenanceCode code, string message)
		{
			try
			{
				WriteLog(
					log4net.Core.Level.Info,
					BuildLogString(code, message)
				);
			}
			catch
			{
			}
		}

		public void Info(IMaintenanceCode code, string message, Exception e)
		{
			try
			{
				WriteLog(
					log4net.Core.Level.Info,
					BuildLogString(code, message),
					e
				);
			}
			catch
			{
			}
		}

		/// <summary>
		/// ログレベル：DEBUGのログ出力
		/// </summary>
		/// <param name="message">メッセージ</param>
		public void Debug(string message)
		{
			Debug(MaintenanceCode.Empty, message);
		}

		public void Debug(IMaintenanceCode code, string message)
		{
			try
			{
				WriteLog(
					log4net.Core.Level.Debug,
					BuildLogString(code, message)
				);
			}
			catch
			{
			}
		}

		public void Debug(IMaintenanceCode code, string message, Exception e)
		{
			try
			{
				WriteLog(
					log4net.Core.Level.Debug,
					BuildLogString(code, message),
					e
				);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Example: code 11000 with sub code 3 and message "done" gives "[11000-3] done".
		/// </summary>
		private static string BuildLogString(IMaintenanceCode code, string message)
		{
			return $"[{MaintenanceCodeToString(code)}] {message}";
		}

		/// <summary>
		/// A sub code of 0 means none and is left out. A null code throws here, and the public
		/// methods' catch blocks absorb that.
		/// </summary>
		private static string MaintenanceCodeToString(IMaintenanceCode code)
		{
			return code.SubCode == 0
				? $"{code.MainCode}"
				: $"{code.MainCode}-{code.SubCode}";
		}

		#endregion
	}

	/// <summary>
	/// Main/sub code pair shown in the log prefix. The static properties build a new instance on
	/// every access, so SetSubCode on one result never changes what the next access returns.
	/// </summary>
	public class MaintenanceCode
		: IMaintenanceCode
	{
		public static MaintenanceCode Empty
			=> new MaintenanceCode(0);

		public static MaintenanceCode Application
			=> new MaintenanceCode(10000);

		public static MaintenanceCode Backup
			=> new MaintenanceCode(11000);

		public static MaintenanceCode Restore
			=> new MaintenanceCode(12000);

		public static MaintenanceCode CCProxy
			=> new MaintenanceCode(13000);

		public static MaintenanceCode YDProxy
			=> new MaintenanceCode(14000);

		public static MaintenanceCode ZipCommand
			=> new MaintenanceCode(15000);

		/// <summary>
		/// SubCode stays 0, which the log prefix treats as having no sub code.
		/// </summary>
		public MaintenanceCode(int mainCode)
		{
			MainCode = mainCode;
		}

		public MaintenanceCode(int mainCode, int subCode)
		{
			MainCode = mainCode;
			SubCode = subCode;
		}

		/// <summary>
		/// Mutates this instance and returns it for chaining. For example,
		/// MaintenanceCode.Backup.SetSubCode(2) is logged as "11000-2".
		/// </summary>
		public MaintenanceCode SetSubCode(int subCode)
		{
			SubCode = subCode;
			return this;
		}

		public int MainCode { get; private set; }
		public int SubCode { get; private set; }
	}
}
