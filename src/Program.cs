using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;

namespace PELDEBEX.Client.Calendar.LogPanel
{
	/// <summary>
	/// Starts the client with the calendar log panel.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			// Sign-in stand-in: the login user is the one App.config names.
			Global.Global.LoginUserId = new Guid(ConfigurationManager.AppSettings["LoginUserId"]);
			ServerProvider.Server = InMemoryServer.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFile"]));

			Application.EnableVisualStyles();
			Global.Global.FrmMain = new Form { Text = "Calendar Log", ClientSize = new System.Drawing.Size(760, 320) };
			Global.Global.FrmMain.Controls.Add(new CtrlCalendarLog { Dock = DockStyle.Fill });
			Global.Global.FrmMain.Shown += (o, e) => Global.Global.IsFinishedLoading = true;
			Application.Run(Global.Global.FrmMain);
		}
	}
}
