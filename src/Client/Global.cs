using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.License;

namespace PELDEBEX.Client.Global
{
	/// <summary>
	/// State the whole client shares.
	/// </summary>
	public static class Global
	{
		public static Form FrmMain { get; set; }

		public static Guid LoginUserId { get; set; }

		/// <summary>
		/// Set once the main form is shown.
		/// </summary>
		public static bool IsFinishedLoading { get; set; }

		/// <summary>
		/// Whether the licence enables a feature.
		/// </summary>
		public static bool IsEnabled(ClientFeatureType feature)
		{
			return ServerProvider.Server.IsEnabled(feature);
		}
	}
}

namespace PELDEBEX.Client.Config
{
	/// <summary>
	/// Creates the client's loggers: console output at the level that App.config names.
	/// </summary>
	public static class AppLogger
	{
		private static readonly ILoggerFactory m_factory = LoggerFactory.Create(builder => builder.AddConsole().SetMinimumLevel(
			(LogLevel)Enum.Parse(typeof(LogLevel), ConfigurationManager.AppSettings["LogLevel"] ?? "Information")));

		public static ILogger CreateLogger(Type type)
		{
			return m_factory.CreateLogger(type);
		}
	}
}

namespace PELDEBEX.Client.Config.ClientPrompt
{
	/// <summary>
	/// When the client asks before acting, from App.config.
	/// </summary>
	public static class Prompt
	{
		/// <summary>
		/// Deleting this many log entries or more asks first.
		/// </summary>
		public static int LogItemsConfirmDelete
		{
			get { return Convert.ToInt32(ConfigurationManager.AppSettings["LogItemsConfirmDelete"]); }
		}
	}
}

namespace PELDEBEX.Utils.Common
{
	/// <summary>
	/// File system checks.
	/// </summary>
	public static class Disk
	{
		/// <summary>
		/// True when the path names an existing file.
		/// </summary>
		public static bool IsValidFile(string path)
		{
			return !string.IsNullOrEmpty(path) && File.Exists(path);
		}
	}
}
