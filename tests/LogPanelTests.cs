/*
 * Drives the calendar log panel end to end through the Panel harness, over an InMemoryServer whose
 * ServerData each test fills. Each test seeds log entries, rights, relations, entities or
 * categories, starts the panel, then clicks toolbar items, presses keys or raises module events.
 * It asserts on the grid rows, the toolbar, the recorded actions and dialogs, and the server data.
 * Most checks follow InMemoryServer's rules: ReadAll filters by user and timestamp, GetAccessRight
 * ORs every matching right, ListAll and GetEntityItem resolve links, Download writes 16384-byte
 * chunks, and IsEnabled refuses every feature.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Calendar.LogPanel;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Background.EventArgs;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.Calendar.Action.EventArgs;
using PELDEBEX.Client.Framework.Calendar.Editor.EventArgs;
using PELDEBEX.Client.Framework.Calendar.Viewer.EventArgs;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using TabPage = PELDEBEX.Client.Framework.Main.NewItemPanel.TabPage;
using PELDEBEX.Client.Framework.Main.PreviewPanel.EventArgs;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using Xunit;
using static CalendarLog.Tests.Panel;

namespace CalendarLog.Tests
{
	public class LogPanelTests
	{
		/// <summary>
		/// Module on which the tests raise the Add, Delete, Group, Update, UpdateComment and
		/// ConnectionStatus events.
		/// </summary>
		private static readonly ModuleInfo Default = ModuleInfoCollection.DefaultModule;

		/// <summary>
		/// Bitmaps are compared by one sampled pixel at (8, 8), because two separate image objects
		/// are never equal by reference.
		/// </summary>
		private static Color Pixel(object image)
		{
			return ((Bitmap)image).GetPixel(8, 8);
		}

		/// <summary>
		/// Sample colour of an icon in the shared image list, to compare against a row's ICON cell.
		/// </summary>
		private static Color Icon(int index)
		{
			return Pixel(ControlIconList.ImageList.Images[index]);
		}

		/// <summary>
		/// A toolbar item counts as shown only when its visibility is Always.
		/// </summary>
		private static bool Shown(Panel p, string item)
		{
			return p.Item(item).Visibility == DevExpress.XtraBars.BarItemVisibility.Always;
		}

		/// <summary>
		/// Builds event args from an entry through LoadWorker.GetArgs, with both of its constructor
		/// arguments left null.
		/// </summary>
		private static NewCalendarEventArgs NewArgs(CalendarUser entry)
		{
			return new LoadWorker(null, null).GetArgs(entry);
		}

		#region Jobs

		[Fact]
		public void Load_ListsTheLoginUsersKnownEntriesNewestFirst() => Run(() =>
		{
			// The entry numbers set the expected order, newest first: Entry 3 comes before Entry
			// 1.
			CalendarUser meeting = Entry(3, type: CalendarType.Meeting, comment: true), plain = Entry(1);
			meeting.VisualLabelId = Guid.NewGuid();
			meeting.StartTime = new DateTime(2026, 12, 3, 15, 30, 0, DateTimeKind.Local).ToUniversalTime();
			plain.VisualLabelId = Guid.NewGuid();
			// Entry 2 is unknown, so it stays out of the known list.
			using (Panel p = new Panel().With(meeting, plain, Entry(2, known: false)))
			{
				p.Data.Categories.Add(new CalendarCategory { Id = meeting.VisualLabelId, Name = "Work" });
				// This log belongs to another user, and ReadAll keeps only the login user's logs,
				// so Entry 4 must not appear.
				p.Data.Logs.Add(new LogEntry { UserId = Guid.NewGuid(), Calendar = Entry(4) });
				p.Start();
				Assert.Equal(new[] { "Entry 3", "Entry 1" }, p.Rows());
				// Skip(5) leaves start, end, location and category; the category name comes from
				// the Categories entry whose Id matches VisualLabelId.
				Assert.Equal(new object[] { meeting.StartTime.ToLocalTime(), meeting.EndTime.ToLocalTime(), "Room 3", "Work" }, p.Row(meeting).ItemArray.Skip(5));
				// plain has a label id with no matching category, so its category cell is expected
				// to be empty.
				Assert.Equal("", p.Row(plain)["COL5"]);
				DataGridView grid = p.Log.TreeList.Controls.OfType<DataGridView>().Single();
				// Local start time 15:30 on 3 December is expected to be formatted as 2026/12/03
				// 15:30 in the grid.
				Assert.Equal("2026/12/03 15:30", grid.Rows[0].Cells[p.Log.TreeList.Columns.IndexOf(p.Log.TreeList.Columns["COL2"])].FormattedValue);
				Assert.Equal(Icon(ControlIconList.MeetingComment), Pixel(p.Row(meeting)["ICON"]));
				Assert.Equal(Icon(ControlIconList.AppointmentList), Pixel(p.Row(plain)["ICON"]));
			}
		});

		[Fact]
		public void KnownToggle_DownShowsTheUnknownEntries() => Run(() =>
		{
			using (Panel p = new Panel().With(Entry(1), Entry(2, known: false)).Start())
			{
				p.Click("knownButtonItem");
				Assert.Equal(new[] { "Entry 2" }, p.Rows());
				// Caption and image index are checked together, so a mismatch in either fails the
				// test.
				Assert.Equal(new object[] { "Unknown", ControlIconList.Unknown }, new object[] { p.Item("knownButtonItem").Caption, p.Item("knownButtonItem").ImageIndex });
				p.Click("knownButtonItem");
				Assert.Equal(new[] { "Entry 1" }, p.Rows());
				Assert.Equal("Known", p.Item("knownButtonItem").Caption);
			}
		});

		[Fact]
		public void View_DownloadsTheFocusedEntryAndShowsIt() => Run(() =>
		{
			CalendarUser large = Entry(1), small = Entry(2, known: false);
			// 60000 characters make the serialised calendar longer than one 16384-byte chunk, so
			// Download raises OnProgress several times.
			large.Location = new string('x', 60000);
			using (Panel p = new Panel().With(large, small).Start())
			{
				Pump(() => p.Done(Actions.ShowCalendarViewer).Count == 1);
				NewCalendarEventArgs shown = (NewCalendarEventArgs)p.Done(Actions.ShowCalendarViewer)[0];
				Assert.Equal(large.Id, shown.ItemId);
				Assert.Contains("xxxx", File.ReadAllText(shown.BinaryFilePath));
				LoadingCalendarEventArgs progress = (LoadingCalendarEventArgs)p.Done(Actions.ShowProgress).Last();
				// The last progress report must cover the whole file: total equals the file length
				// and current equals total.
				Assert.Equal(new[] { new FileInfo(shown.BinaryFilePath).Length, progress.TotalValue }, new[] { progress.TotalValue, progress.CurrentValue });
				int reported = p.Done(Actions.ShowProgress).Count;

				p.Click("knownButtonItem");
				Pump(() => ((NewCalendarEventArgs)p.Done(Actions.ShowCalendarViewer).Last()).ItemId == small.Id);
				Assert.True(File.Exists(p.Args(small).BinaryFilePath));
				// The progress count is expected to stay the same after the small entry is shown.
				Assert.Equal(reported, p.Done(Actions.ShowProgress).Count);

				NewCalendarEventArgs known = NewArgs(small);
				known.IsKnown = true;
				int cleared = p.Done(Actions.ClearCalendarViewer).Count;
				// A Known update with IsKnown true moves the small entry out of the unknown list,
				// which is then empty, and the viewer is cleared.
				Default.RaiseEvent(ModuleEvents.UpdateComment, null, new ItemUpdatedEventArgs<NewCalendarEventArgs>(ItemUpdatedType.Known, new[] { known }));
				Pump(() => p.Done(Actions.ClearCalendarViewer).Count > cleared);
				Assert.Empty(p.Rows());
				Assert.True(p.Done(Actions.ClearCalendarViewer).Count > cleared);
			}
		});

		[Fact]
		public void Open_ButtonAndEnterViewTheSelectedEntries() => Run(() =>
		{
			using (Panel p = new Panel().With(Entry(1), Entry(2)).Start())
			{
				p.SelectAll();
				p.Click("viewButtonItem");
				Assert.Equal(2, p.Done(Actions.ViewItem).Count);
				Assert.All(p.Done(Actions.ViewItem).Cast<ViewAppointmentArgs>(), view => Assert.True(File.Exists(view.FilePath)));
				p.Key(Keys.Enter);
				// Enter repeats the view for both selected rows, so the count goes from 2 to 4.
				Assert.Equal(4, p.Done(Actions.ViewItem).Count);
			}
		});

		[Fact]
		public void Copy_PutsTheSelectedFilesOnTheClipboard() => Run(() =>
		{
			CalendarUser entry = Entry(1);
			using (Panel p = new Panel().With(entry).Start())
			{
				p.Click("copyButtonItem");
				Assert.Equal(new[] { p.Args(entry).BinaryFilePath }, Clipboard.GetFileDropList().Cast<string>());
			}
		});

		[Fact]
		public void LinkedItem_SelectsTheRelatedJobAndSkipsOthers() => Run(() =>
		{
			// The known list holds only linked at first; the toggle later brings orphan up.
			CalendarUser linked = Entry(2), orphan = Entry(1, known: false);
			Guid job = Guid.NewGuid(), calendar = Guid.NewGuid();
			using (Panel p = new Panel().With(linked, orphan))
			{
				p.Data.Entities.Add(new EntityItem { Id = job, EntityType = EntityType.Job });
				p.Data.Entities.Add(new EntityItem { Id = calendar, EntityType = EntityType.Calendar });
				p.Data.Relations.Add(new ItemRelation { LeftType = EntityType.Job, LeftId = job, RightId = linked.Id });
				// A second relation of type Calendar also points at linked; the expected selection
				// holds only the job.
				p.Data.Relations.Add(new ItemRelation { LeftType = EntityType.Calendar, LeftId = calendar, RightId = linked.Id });
				// No EntityItem exists for the memo id, so GetEntityItem returns null and find is
				// expected to show one Information dialog instead of a second selection.
				p.Data.Relations.Add(new ItemRelation { LeftType = EntityType.Memo, LeftId = Guid.NewGuid(), RightId = orphan.Id });
				p.Start();
				p.Click("findButtonItem");
				SelectItemsArgs select = (SelectItemsArgs)p.Done(ModuleActions.SelectItems).Single();
				Assert.Equal(EntityType.Job, select.Type);
				Assert.Equal(job, select.Items.Single().Id);

				p.Click("knownButtonItem");
				p.Click("findButtonItem");
				Assert.Single(p.Done(ModuleActions.SelectItems));
				Assert.Equal(new[] { "Information" }, p.Dialogs);
			}
		});

		[Fact]
		public void Delete_RemovesEntriesAskingFromTheConfiguredCount() => Run(() =>
		{
			CalendarUser first = Entry(1), second = Entry(2), third = Entry(3);
			using (Panel p = new Panel().With(first, second, third).Start())
			{
				// With nothing selected, the focused newest row, Entry 3, is deleted without a
				// dialog.
				p.Click("deleteButtonItem");
				Assert.Equal(new[] { "Entry 2", "Entry 1" }, p.Rows());
				Assert.Empty(p.Dialogs);

				p.SelectAll();
				p.Click("deleteButtonItem");
				// Two selected rows bring up a dialog, and the default answer keeps both rows.
				Assert.Single(p.Dialogs);
				Assert.Equal(2, p.Rows().Length);
				p.Answer = DialogResult.Yes;
				p.Key(Keys.Delete);
				Assert.Empty(p.Rows());
				// RemoveLogs removes the logs from the server data as well as the rows from the
				// grid.
				Assert.Empty(p.Data.Logs);
			}
		});

		[Fact]
		public void Delete_NeedsTheDeleteRight() => Run(() =>
		{
			// Read and Update without Delete: GetAccessRight ORs the matching rights, so the
			// Delete flag is never set.
			using (Panel p = new Panel().With(AccessRight.Read | AccessRight.Update, Entry(1)).Start())
			{
				Assert.False(Shown(p, "deleteButtonItem"));
				p.Key(Keys.Delete);
				Assert.Single(p.Rows());
				Assert.Single(p.Data.Logs);
			}
		});

		[Fact]
		public void MarkReadAndUnread_StoreTheReadState() => Run(() =>
		{
			CalendarUser entry = Entry(1);
			using (Panel p = new Panel().With(entry).Start())
			{
				p.Click("markReadButtonItem");
				// The read flag must change both in the row's args and on the stored calendar,
				// which MarkRead sets.
				Assert.True(p.Args(entry).IsRead && entry.ItemNewIsRead);
				p.Click("markUnreadButtonItem");
				Assert.False(p.Args(entry).IsRead || entry.ItemNewIsRead);
			}
		});

		[Fact]
		public void Comment_StaysBehindTheLicence() => Run(() =>
		{
			using (Panel p = new Panel().With(Entry(1)).Start())
			{
				// IsEnabled refuses every feature, so the button stays hidden; running
				// CommentWorker directly still opens the comment.
				Assert.False(Shown(p, "commentButtonItem"));
				new CommentWorker(p.Log.TreeList).Run(p.Log.TreeList.SelectionArgs, false, false, null);
				ViewAppointmentArgs view = (ViewAppointmentArgs)p.Done(Actions.ViewComment).Single();
				Assert.True(File.Exists(view.FilePath));
			}
		});

		[Fact]
		public void Toolbar_FollowsSelectionReadStateAndRights() => Run(() =>
		{
			string[] items = { "viewButtonItem", "copyButtonItem", "deleteButtonItem", "markReadButtonItem", "markUnreadButtonItem", "findButtonItem", "commentButtonItem" };
			// Entry 2 has full rights and is unread; Entry 1 is read and has no Delete right.
			using (Panel p = new Panel().With(Entry(2)).With(AccessRight.Read | AccessRight.Update, Entry(1, read: true)).Start())
			{
				// Only the focused Entry 2 is selected, so it can be marked read but not unread,
				// and the comment item stays hidden.
				Assert.Equal(new[] { true, true, true, true, false, true, false }, items.Select(item => Shown(p, item)));
				p.SelectAll();
				// With the mixed selection, Delete is hidden because one entry lacks the right,
				// both read items show, and find is hidden.
				Assert.Equal(new[] { true, true, false, true, true, false, false }, items.Select(item => Shown(p, item)));
				p.Log.TreeList.Controls.OfType<DataGridView>().Single().ClearSelection();
				Pump();
				Assert.Equal(new[] { false, false, false, false, false, false, false }, items.Select(item => Shown(p, item)));
			}
		});

		[Fact]
		public void Notices_AddGroupUpdateAndDelete() => Run(() =>
		{
			CalendarUser entry = Entry(1), series = Entry(2), grouped = Entry(3);
			// The entry marked as a recurrence series is raised through Add but is expected to
			// stay out of the rows.
			series.RecurrenceType = RecurrenceType.RecurrenceSeries;
			using (Panel p = new Panel().Start())
			{
				p.Data.Logs.Add(new LogEntry { UserId = User, Calendar = entry });
				Default.RaiseEvent(ModuleEvents.Add, null, NewArgs(series));
				Default.RaiseEvent(ModuleEvents.Add, null, NewArgs(entry));
				Default.RaiseEvent(ModuleEvents.Group, null, new NewCalendarCollection(new[] { NewArgs(grouped) }));
				Assert.Equal(new[] { "Entry 3", "Entry 1" }, p.Rows());
				// Adding the entry is expected to send exactly one Upload request for its id,
				// performed by CalendarLogModule.
				RequestInfo upload = ((RequestEventArgs)p.Done(Actions.CalendarRequestStatusUpdate).Single()).Requests.Single();
				Assert.Equal(new object[] { RequestType.Upload, entry.Id, Modules.CalendarLogModule }, new object[] { upload.Type, upload.ItemId, p.Performed.Last().Item2 });

				// A temporary file stands for a cached download; the update is expected to delete
				// it.
				string cached = p.Args(entry).BinaryFilePath = Path.GetTempFileName();
				entry.Subject = "Changed";
				entry.StartTime = entry.StartTime.AddDays(5);
				Default.RaiseEvent(ModuleEvents.Update, null, new UpdateCalendarArgs(NewArgs(entry), entry));
				Assert.False(File.Exists(cached));
				Assert.Equal("Changed", p.Row(entry)["COL1"]);
				Assert.Equal(entry.Id.ToString(), p.Log.TreeList.FocusedArgs.UID);
				Assert.Equal(RequestType.Update, ((RequestEventArgs)p.Done(Actions.CalendarRequestStatusUpdate).Last()).Requests.Single().Type);

				int cleared = p.Done(Actions.ClearCalendarViewer).Count;
				// Deleting removes the row and the log, and clears the viewer exactly once.
				Default.RaiseEvent(ModuleEvents.Delete, null, NewArgs(entry));
				Assert.Equal(new[] { "Entry 3" }, p.Rows());
				Assert.Empty(p.Data.Logs);
				Assert.Equal(cleared + 1, p.Done(Actions.ClearCalendarViewer).Count);
			}
		});

		[Fact]
		public void ItemUpdatedNotices_ApplyCommentBinaryKnownAndRead() => Run(() =>
		{
			CalendarUser entry = Entry(1), other = Entry(2, read: true);
			using (Panel p = new Panel().With(entry, other).Start())
			{
				NewCalendarEventArgs update = NewArgs(entry);
				update.CommentId = Guid.NewGuid();
				update.BinaryFilePath = "file";
				update.IsKnown = false;
				NewCalendarEventArgs[] updates = { update };
				// Sent by the panel's own tree list, this update is expected to be ignored, so the
				// comment id stays empty.
				Default.RaiseEvent(ModuleEvents.UpdateComment, p.Log.TreeList, new ItemUpdatedEventArgs<NewCalendarEventArgs>(ItemUpdatedType.Comment, updates));
				Assert.Equal(Guid.Empty, p.Args(entry).CommentId);
				Default.RaiseEvent(ModuleEvents.UpdateComment, null, new ItemUpdatedEventArgs<NewCalendarEventArgs>(ItemUpdatedType.Comment, updates));
				Assert.Equal(Icon(ControlIconList.CalendarComment), Pixel(p.Row(entry)["ICON"]));
				// The Binary update sets the file path and also marks the entry read.
				Default.RaiseEvent(ModuleEvents.UpdateComment, null, new ItemUpdatedEventArgs<NewCalendarEventArgs>(ItemUpdatedType.Binary, updates));
				Assert.Equal("file", p.Args(entry).BinaryFilePath);
				Assert.True(p.Args(entry).IsRead);
				NewCalendarEventArgs unread = NewArgs(other);
				unread.IsRead = false;
				Default.RaiseEvent(ModuleEvents.UpdateComment, null, new ItemUpdatedEventArgs<NewCalendarEventArgs>(ItemUpdatedType.Read, new[] { unread }));
				Assert.False(p.Args(other).IsRead);
				// The update has IsKnown false, so the entry leaves the known list and only Entry
				// 2 remains.
				Default.RaiseEvent(ModuleEvents.UpdateComment, null, new ItemUpdatedEventArgs<NewCalendarEventArgs>(ItemUpdatedType.Known, updates));
				Assert.Equal(new[] { "Entry 2" }, p.Rows());
			}
		});

		[Fact]
		public void TabShown_RefreshesTheViewerOnlyForItsTab() => Run(() =>
		{
			using (Panel p = new Panel().With(Entry(1)).Start())
			{
				Pump(() => p.Done(Actions.ShowCalendarViewer).Count == 1);
				ModuleInfo logPanel = ModuleInfoCollection.GetModule(Modules.LogPanelModule);
				// JobTab is expected to leave the viewer alone; NoteTab refreshes it once more.
				logPanel.RaiseEvent(ModuleEvents.Show, null, new ShowTabPageEventArgs(TabPage.JobTab));
				Assert.Single(p.Done(Actions.ShowCalendarViewer));
				logPanel.RaiseEvent(ModuleEvents.Show, null, new ShowTabPageEventArgs(TabPage.NoteTab));
				Assert.Equal(2, p.Done(Actions.ShowCalendarViewer).Count);
			}
		});

		[Fact]
		public void Reconnect_MergesOnlyNewerEntriesAndRecounts() => Run(() =>
		{
			CalendarUser old = Entry(1, read: true), newer = Entry(2);
			using (Panel p = new Panel().With(old).Start())
			{
				// The change to old is not expected in the grid, because ReadAll returns only
				// entries with ItemNewTimestamp after the last load.
				old.Subject = "Not reloaded";
				p.With(newer);
				Default.RaiseEvent(ModuleEvents.ConnectionStatus, null, new ConnectionStatusEventArgs(null));
				Assert.Equal(new[] { "Entry 2", "Entry 1" }, p.Rows());
				// old is read and newer is not; the count expected is 1.
				Assert.Equal(1, p.Field<CountWorker<NewCalendarEventArgs>>("uploadWorker").Count);
			}
		});

		[Fact]
		public void LanguageSwitch_RefreshesCaptions() => Run(() =>
		{
			// The language file holds one key=value pair per line.
			File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", "test.txt"), "MENU_COPY=Kopieren\nSUBJECT=Betreff");
			using (Panel p = new Panel().With(Entry(1)).Start())
			{
				try
				{
					LanguageService.SetLanguage("test");
					Pump();
					Assert.Equal("Kopieren", p.Item("copyButtonItem").Caption);
					Assert.Equal("Betreff", p.Log.TreeList.Columns["COL1"].Caption);
				}
				finally
				{
					// The language is restored to en so later tests see the default captions.
					LanguageService.SetLanguage("en");
				}
			}
		});

		[Fact]
		public void Dispose_RemovesEveryHandler() => Run(() =>
		{
			using (Panel p = new Panel().Start())
			{
				// The log is disposed before the events are raised, so none of them may reach it
				// and nothing is performed.
				p.Log.Dispose();
				Default.RaiseEvent(ModuleEvents.Add, null, NewArgs(Entry(1)));
				Default.RaiseEvent(ModuleEvents.Delete, null, NewArgs(Entry(1)));
				ModuleInfoCollection.GetModule(Modules.LogPanelModule).RaiseEvent(ModuleEvents.Show, null, new ShowTabPageEventArgs(TabPage.NoteTab));
				LanguageService.SetLanguage("en");
				Pump();
				Assert.Empty(p.Performed);
			}
		});

		#endregion

		#region Rules

		[Fact]
		public void BackgroundDownload_CancelEndsQuietlyAndFailureReportsTheError() => Run(() =>
		{
			CalendarUser entry = Entry(1), gone = Entry(2, known: false);
			entry.Location = new string('x', 60000);
			using (Panel p = new Panel().With(entry, gone).Start())
			{
				List<object> events = new List<object>();
				DownloadWorker worker = new DownloadWorker(p.Log.TreeList);
				// Cancel is called from the first progress report, while later chunks remain; the
				// run is expected to end with only a false completion and no exception.
				worker.WorkerProgress += (o, current, total, text) => worker.Cancel();
				worker.WorkerException += (o, ex) => events.Add(ex);
				worker.WorkerCompleted += (o, ok, ret) => events.Add(ok);
				worker.BeginRun(new[] { p.Args(entry) }, false, true);
				Pump(() => events.Count > 0);
				Assert.Equal(new object[] { false }, events);

				// With its log removed, Download finds no calendar for gone and throws
				// InvalidOperationException, which is expected to come before the false
				// completion.
				p.Data.Logs.RemoveAll(log => log.Calendar == gone);
				events.Clear();
				// The unknown entry may not be in the grid, so args are built directly when
				// FindArgs returns null.
				worker.BeginRun(new[] { p.Log.TreeList.FindArgs(gone.Id.ToString()) ?? NewArgs(gone) }, false, false);
				Pump(() => events.Count > 1);
				Assert.IsType<InvalidOperationException>(events[0]);
				Assert.Equal(false, events[1]);
			}
		});

		[Fact]
		public void ModuleRegistry_ExclusiveHandlerReplacesTheOthers()
		{
			ModuleInfo module = new ModuleInfo();
			List<string> calls = new List<string>();
			module.AddSupportedEvent("E", (n, s, a) => { calls.Add("first"); return null; }, false);
			module.AddSupportedEvent("E", (n, s, a) => { calls.Add("second"); return null; }, false);
			module.RaiseEvent("E", null, null);
			// An exclusive handler replaces the two earlier ones, so the second raise calls only
			// this handler.
			module.AddSupportedEvent("E", (n, s, a) => { calls.Add("only"); return null; }, true);
			module.RaiseEvent("E", null, null);
			Assert.Equal(new[] { "first", "second", "only" }, calls);
		}

		[Fact]
		public void LanguageService_FallsBackToTheKeyAndFormats()
		{
			// An unknown key comes back unchanged.
			Assert.Equal("NO_SUCH_KEY", LanguageService.GetString("NO_SUCH_KEY"));
			Assert.Equal("Failed to open the entry.", LanguageService.GetString(LanguageConstant.XC_FAILTOOPEN, "open"));
		}

		#endregion
	}
}
