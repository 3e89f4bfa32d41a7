using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using NetOffice;
using SheetExport;

namespace BELLERO.Client
{
	/// <summary>
	/// ロガークラス
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// ロガーインスタンス
		/// </summary>
		private static ILog _Log;

		/// <summary>
		/// 初期化済みフラグ
		/// </summary>
		private static bool _Initialized = false;

		/// <summary>
		/// ログファイル名
		/// </summary>
		public static readonly string upgradeLogFilename = StringResources.GetResourceString(32226);

		/// <summary>
		/// ロガークラスの初期化をする
		/// </summary>
		public static void Init()
		{
			try
			{
				// Init can be called more than once. Once a call has succeeded, later calls return
				// at once.
				if(_Initialized)
				{
					return;
				}
				// Initialize the logger instance, if has not been done already
				string name = StringResources.GetResourceString(31960);
				log4net.Repository.Hierarchy.Logger h = (log4net.Repository.Hierarchy.Logger)LogManager.GetRepository().GetLogger(name);
				// The file appender is built only when the named logger has no appenders of its
				// own. This keeps repeated setup from attaching a second appender to the same
				// file.
				if (h.Appenders.Count == 0)
				{
					// サイズでローテーションするファイルアペンダーを生成する
					string logFile = Path.Combine(Path.GetTempPath(), upgradeLogFilename);
					RollingFileAppender appender = new RollingFileAppender();
					appender.Name = StringResources.GetResourceString(32005);
					appender.File = logFile;
					// Writes always go to the same file name. On rollover, that file is renamed to
					// a numbered backup.
					appender.StaticLogFileName = true;
					appender.AppendToFile = true;
					appender.RollingStyle = RollingFileAppender.RollingMode.Size;
					// At most the live file plus three backups are kept. The oldest backup is
					// deleted on the next roll.
					appender.MaxSizeRollBackups = 3;
					appender.MaximumFileSize = StringResources.GetResourceString(32044);
					// The backup number goes before the extension, so backups keep the same file
					// type.
					appender.PreserveLogFileNameExtension = true;
					// ログレイアウトを設定する
					PatternLayout layout = new PatternLayout();
					layout.ConversionPattern = StringResources.GetResourceString(32051);
					appender.Layout = layout;
					// Both objects must be activated after all their properties are set. The
					// layout goes first because the appender uses it.
					layout.ActivateOptions();
					appender.ActivateOptions();
					// This attaches the appender to the root logger, and the named logger reaches
					// it through additivity.
					BasicConfigurator.Configure(appender);
				}
				_Log = LogManager.GetLogger(name);
				// The flag is set only after the logger is obtained. If setup throws, the
				// exception is swallowed and the next Init call tries again.
				_Initialized = true;
				_Log.Info(StringResources.GetResourceString(32164) + DateTime.Now.ToString(StringResources.GetResourceString(32209)));
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Log an Info message
		/// </summary>
		/// <param name="message">message why to log</param>
		public static void Info(object message)
		{
			// Until Init succeeds, every logging call is silently dropped.
			if (_Log == null)
			{
				return;
			}
			_Log.Info(StringResources.GetResourceString(32212) + NetOffice.Core.Default.ProxyCount + StringResources.GetResourceString(32217) + message);
		}

		/// <summary>
		/// Log exceptions
		/// </summary>
		/// <param name="message">message why to log</param>
		/// <param name="e">the exception to log</param>
		public static void Info(object message, Exception e)
		{
			if (_Log == null)
			{
				return;
			}
			_Log.Info(StringResources.GetResourceString(32212) + NetOffice.Core.Default.ProxyCount + StringResources.GetResourceString(32217) + message, e);
		}

		/// <summary>
		/// Log an Error message
		/// </summary>
		/// <param name="message">message why to log</param>
		public static void Error(object message)
		{
			if (_Log == null)
			{
				return;
			}
			_Log.Error(StringResources.GetResourceString(32212) + NetOffice.Core.Default.ProxyCount + StringResources.GetResourceString(32217) + message);
		}

		/// <summary>
		/// Log exceptions
		/// </summary>
		/// <param name="message">message why to log</param>
		/// <param name="e">the exception to log</param>
		public static void Error(object message, Exception e)
		{
			if (_Log == null)
			{
				return;
			}
			_Log.Error(StringResources.GetResourceString(32212) + NetOffice.Core.Default.ProxyCount + StringResources.GetResourceString(32217) + message, e);
		}

		/// <summary>
		/// Log an Debug message
		/// </summary>
		/// <param name="message">message why to log</param>
		public static void Debug(object message)
		{
			if (_Log == null)
			{
				return;
			}
			_Log.Debug(StringResources.GetResourceString(32212) + NetOffice.Core.Default.ProxyCount + StringResources.GetResourceString(32217) + message);
		}

		/// <summary>
		/// Log exceptions
		/// </summary>
		/// <param name="message">message why to log</param>
		/// <param name="e">the exception to log</param>
		public static void Debug(object message, Exception e)
		{
			if (_Log == null)
			{
				return;
			}
			_Log.Debug(StringResources.GetResourceString(32212) + NetOffice.Core.Default.ProxyCount + StringResources.GetResourceString(32217) + message, e);
		}
		/// <summary>
		/// Log an Warning message
		/// </summary>
		/// <param name="message">message why to log</param>
		public static void Warn(object message)
		{
			if (_Log == null)
			{
				return;
			}
			_Log.Warn(StringResources.GetResourceString(32212) + NetOffice.Core.Default.ProxyCount + StringResources.GetResourceString(9295) + message);
		}

		/// <summary>
		/// Log exceptions
		/// </summary>
		/// <param name="message">message why to log</param>
		/// <param name="e">the exception to log</param>
		public static void Warn(object message, Exception e)
		{
			if (_Log == null)
			{
				return;
			}
			_Log.Warn(StringResources.GetResourceString(4920) + NetOffice.Core.Default.ProxyCount + StringResources.GetResourceString(9295) + message, e);
		}
	}
}
