using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Calendar.LogPanel;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Calendar.Action.EventArgs;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Entity;
using Xunit;
using G = PELDEBEX.Client.Global.Global;

namespace CalendarLog.Tests
{
	/// <summary>
	/// The calendar log panel as the program joins it, in a shown main form over a server replacement
	/// holding the test's data, on the one UI thread all tests share; it records the actions performed.
	/// </summary>
	public sealed class Panel : IDisposable
	{
		public static readonly Guid User = Guid.NewGuid();

		private static readonly BlockingCollection<Action> s_work = StartUiThread();

		public readonly ServerData Data = new ServerData();
		public readonly List<Tuple<string, string, System.EventArgs>> Performed = new List<Tuple<string, string, System.EventArgs>>();
		public readonly List<string> Dialogs = new List<string>();
		public DialogResult Answer = DialogResult.No;
		public CtrlCalendarLog Log;
		private readonly System.Windows.Forms.Timer m_dialogCloser = new System.Windows.Forms.Timer { Interval = 50 };
		private static readonly string[] s_modules = { Modules.StatusPanelModule, Modules.ViewerPanelModule, Modules.MainFormModule };
		private static readonly string[] s_actions = { Actions.CalendarRequestStatusUpdate, Actions.ShowCalendarViewer, Actions.ClearCalendarViewer, Actions.ShowProgress, ModuleActions.SelectItems };

		/// <summary>
		/// Runs a test body on the UI thread and rethrows its failure.
		/// </summary>
		public static void Run(Action body)
		{
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				s_work.Add(() => { try { body(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
				done.Wait();
			}
			if (error != null) throw new Exception(error.Message, error);
		}

		private static BlockingCollection<Action> StartUiThread()
		{
			BlockingCollection<Action> work = new BlockingCollection<Action>();
			Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			return work;
		}

		public static CalendarUser Entry(int n, bool known = true, bool read = false, CalendarType type = CalendarType.Appointment, bool comment = false)
		{
			return new CalendarUser
			{
				Id = Guid.NewGuid(), Subject = "Entry " + n, Location = "Room " + n, CalendarType = type, CommentId = comment ? Guid.NewGuid() : Guid.Empty,
				StartTime = new DateTime(2026, 12, n, 9, 0, 0, DateTimeKind.Utc), EndTime = new DateTime(2026, 12, n, 10, 0, 0, DateTimeKind.Utc),
				ItemNewIsKnown = known, ItemNewIsRead = read, ItemNewTimestamp = new DateTime(2026, 12, n, 0, 0, 0, DateTimeKind.Utc)
			};
		}

		/// <summary>
		/// Adds entries to the login user's log, with the rights given (all by default).
		/// </summary>
		public Panel With(AccessRight rights, params CalendarUser[] entries)
		{
			foreach (CalendarUser entry in entries)
			{
				Data.Logs.Add(new LogEntry { UserId = User, Calendar = entry });
				Data.Rights.Add(new ItemRight { UserId = User, ItemId = entry.Id, Rights = rights });
			}
			return this;
		}

		public Panel With(params CalendarUser[] entries)
		{
			return With(AccessRight.Read | AccessRight.Update | AccessRight.Delete, entries);
		}

		/// <summary>
		/// Logs in, connects the server and shows the main form with the panel, as the program does.
		/// </summary>
		public Panel Start()
		{
			G.LoginUserId = User;
			ServerProvider.Server = new InMemoryServer(Data);
			foreach (string module in s_modules)
				foreach (string action in s_actions)
					ModuleInfoCollection.GetModule(module).AddSupportedEvent(action, Record, false);
			ModuleInfoCollection.DefaultModule.AddSupportedEvent(Actions.ViewItem, Record, false);
			ModuleInfoCollection.DefaultModule.AddSupportedEvent(Actions.ViewComment, Record, false);
			m_dialogCloser.Tick += (o, e) =>
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if (dialog == null) return;
				Dialogs.Add(dialog.Text);
				dialog.DialogResult = Answer;
			};
			m_dialogCloser.Start();
			G.FrmMain = new Form { Width = 700, Height = 400 };
			Log = new CtrlCalendarLog { Dock = DockStyle.Fill };
			G.FrmMain.Controls.Add(Log);
			G.FrmMain.Shown += (o, e) => G.IsFinishedLoading = true;
			G.FrmMain.Show();
			Pump(() => Log.TreeList.DataSource != null);
			Pump();
			return this;
		}

		private System.EventArgs Record(string name, object sender, System.EventArgs args)
		{
			Performed.Add(Tuple.Create(name, sender as string, args));
			return null;
		}

		public List<System.EventArgs> Done(string name)
		{
			return Performed.Where(p => p.Item1 == name).Select(p => p.Item3).ToList();
		}

		/// <summary>
		/// Lets the UI thread work until the condition holds (or a while has passed).
		/// </summary>
		public static void Pump(Func<bool> until = null)
		{
			DateTime end = DateTime.Now.AddSeconds(until == null ? 0.3 : 10);
			do { Application.DoEvents(); Thread.Sleep(10); } while (DateTime.Now < end && (until == null || !until()));
		}

		public T Field<T>(string name)
		{
			return (T)typeof(CtrlCalendarLog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Log);
		}

		/// <summary>
		/// The subjects of the rows, in the order shown.
		/// </summary>
		public string[] Rows()
		{
			return ((System.Data.DataTable)Log.TreeList.DataSource).DefaultView.Cast<System.Data.DataRowView>().Select(r => (string)r["COL1"]).ToArray();
		}

		public System.Data.DataRow Row(CalendarUser entry)
		{
			return ((System.Data.DataTable)Log.TreeList.DataSource).Rows.Find(entry.Id.ToString());
		}

		public DevExpress.XtraBars.BarButtonItem Item(string name)
		{
			return Field<DevExpress.XtraBars.BarButtonItem>(name);
		}

		/// <summary>
		/// Clicks a toolbar or menu item, as the user does.
		/// </summary>
		public void Click(string name)
		{
			Item(name).PerformClick();
			Pump();
		}

		/// <summary>
		/// A key pressed on the list.
		/// </summary>
		public void Key(Keys key)
		{
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Log.TreeList, new object[] { new KeyEventArgs(key) });
			Pump();
		}

		/// <summary>
		/// The grid's rows all selected, as with Ctrl+A.
		/// </summary>
		public void SelectAll()
		{
			Log.TreeList.Controls.OfType<DataGridView>().Single().SelectAll();
			Pump();
		}

		public NewCalendarEventArgs Args(CalendarUser entry)
		{
			return Log.TreeList.FindArgs(entry.Id.ToString());
		}

		public void Dispose()
		{
			m_dialogCloser.Dispose();
			G.FrmMain.Dispose();
			foreach (string module in s_modules)
				foreach (string action in s_actions)
					ModuleInfoCollection.GetModule(module).RemoveSupportedEvent(action, Record);
			ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(Actions.ViewItem, Record);
			ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(Actions.ViewComment, Record);
			G.IsFinishedLoading = false;
		}
	}
}
