/*
 * Configures log4net from an XML file embedded in this assembly as a manifest resource, the first
 * time a derived logger is constructed. A static flag shared by all instances records whether that
 * configuration finished, so later constructions skip it. ReCreateLogFile clears the flag and runs
 * the load again.
 */
using System.IO;
using System.Reflection;

using log4net;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using log4net.Config;

namespace Obtato.DataExportTool.Loggers
{
    /// <summary>
    /// log4net設定を適用したロガー。
    /// </summary>
    public abstract class ConfiguredLogger
    {
        /// <summary>
        /// ロガーのコンフィグ定義。
        /// </summary>
        private const string LogConfig = "Obtato.DataExportTool.Loggers.log.config";

        /// <summary>
        /// Shared by every derived instance and set only inside this class. It becomes true only
        /// after XmlConfigurator.Configure returns without throwing.
        /// </summary>
        protected static bool IsConfigLoaded
        {
            get;
            private set;
        }

        /// <summary>
        /// 設定の読み込み状態は全インスタンスで共通化する。
        /// </summary>
        static ConfiguredLogger()
        {
            ConfiguredLogger.IsConfigLoaded = false;
        }

        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        protected ConfiguredLogger()
        {
            // インスタンス生成時に設定を読み込む
            this.LoadConfig();
        }

        /// <summary>
        /// ロガーの設定情報を読み込む。
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                // Only the first successful load does any work, and later constructors pass
                // straight through.
                if (!ConfiguredLogger.IsConfigLoaded)
                {
                    // 渡されたアセンブリに基づいてログリポジトリを作成する
                    ILoggerRepository rep = LogManager.CreateRepository(Assembly.GetCallingAssembly(), typeof(Hierarchy));

                    // このアセンブリに埋め込まれたログコンフィグからストリームを作る
                    using (Stream src = Assembly.GetExecutingAssembly().GetManifestResourceStream(LogConfig))
                    {
                        XmlConfigurator.Configure(rep, src);
                    }
                    // Set only after configuration completes. An exception before this point is
                    // swallowed by the empty catch and leaves the flag false, so the next
                    // constructor call tries again.
                    ConfiguredLogger.IsConfigLoaded = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// ログファイルを再生成する。
        /// </summary>
        public virtual void ReCreateLogFile()
        {
            // Clearing the flag first forces LoadConfig past its guard, so the repository is
            // created and configured again.
            ConfiguredLogger.IsConfigLoaded = false;
            LoadConfig();
        }
    }
}
