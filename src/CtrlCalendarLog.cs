/*
 * Shows calendar log entries in a tree list with a toolbar and a context menu, and keeps that list
 * in step with module-wide events. The constructor runs four steps in order: it builds the
 * designer controls, sets icons and tree options, wires UI handlers, and then registers module
 * event handlers. Once the control is fully painted, it passes itself to TreeList.LoadData as the
 * host. The ITreeListHost members then supply the table schema, the row values, the column setup
 * and the visibility of each entry. Focus and selection changes drive the toolbar buttons and the
 * viewer panel, and the viewer may first download an entry's binary file. DisposeModule removes
 * every module event that RegisterHandlers added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using Microsoft.Extensions.Logging;

using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Config.ClientPrompt;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Background.EventArgs;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.Calendar.Action.EventArgs;
using PELDEBEX.Client.Framework.Calendar.Viewer.EventArgs;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Main.NewItemPanel;
using PELDEBEX.Client.Framework.Main.PreviewPanel.EventArgs;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Utils.Common;

using ItemType = PELDEBEX.ServerCluster.Object.ItemType;
using TabPage = PELDEBEX.Client.Framework.Main.NewItemPanel.TabPage;

namespace PELDEBEX.Client.Calendar.LogPanel
{
	/// <summary>
	/// Hosts a CtrlBaseTreeList of NewCalendarEventArgs and implements ITreeListHost, so the tree
	/// list can ask it for the schema, the row contents, the column setup and which entries are
	/// visible.
	/// </summary>
	[Module("Calendar.LogPanel.Modules.CtrlCalendarLog")]
	public sealed class CtrlCalendarLog: BaseUserControl, ITreeListHost<NewCalendarEventArgs>
	{
		#region Variable Declaration

		/// <summary>
		/// One logger for the type, shared by all instances.
		/// </summary>
		private static readonly ILogger _logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

		/// <summary>
		/// Category cache used by GetCategoryName. It is read from CalendarCategoryDB on the first
		/// lookup and then kept for the life of the control.
		/// </summary>
		private IEnumerable<CalendarCategory> _categoryList;

		/// <summary>
		/// Server access taken once from ServerProvider in the constructor. Both the initial load
		/// and the reconnect load use its CalendarDB, and Menu_FindItem uses its ItemRelationDB.
		/// </summary>
		private readonly IClientImpl server;

		/// <summary>
		/// Indexes into ControlIconList.ImageList, copied in InitComponent. GetDataRow picks each
		/// row's icon from the meeting and appointment values.
		/// </summary>
		private int calendarIconIndex;

		private int meetingIconIndex;

		private int appointmentIconIndex;

		private int meetingCommentIconIndex;

		private int calendarCommentIconIndex;

		/// <summary>
		/// Menu_KnownState swaps the known toggle between knownIconIndex and unknownIconIndex.
		/// RefreshLanguage then compares ImageIndex with unknownIconIndex to pick the caption, so
		/// the caption tracks the icon.
		/// </summary>
		private int knownIconIndex;

		private int unknownIconIndex;

		/// <summary>
		/// Created in AfterInit and reset again after a reconnect, so HandleConnectionStatusEvent
		/// relies on AfterInit having run first.
		/// </summary>
		private CountWorker<NewCalendarEventArgs> uploadWorker;

		private CtrlBaseTreeList<NewCalendarEventArgs> logTreeList;

		private LoadWorker loadWorker;

		/// <summary>
		/// Cached delegate, created once and reused whenever download completion has to be
		/// marshalled to the UI thread.
		/// </summary>
		private DownloadResultHandler m_DownloadWorkerCompletedDelegate;

		/// <summary>
		/// The entry last requested by Menu_ViewSelection. Download progress events read its
		/// subject and creation time.
		/// </summary>
		private NewCalendarEventArgs _currentLog;

		/// <summary>
		/// At most one download worker is kept. It is created on demand, set to null when it
		/// completes, and cancelled when a later focus change finds no focus or a file already on
		/// disk.
		/// </summary>
		private DownloadWorker _downloadWorker;

		private System.ComponentModel.IContainer components;

		private DevExpress.XtraBars.BarManager barManager;

		private DevExpress.XtraBars.Bar toolBar;

		private DevExpress.XtraBars.BarButtonItem knownButtonItem;

		private DevExpress.XtraBars.BarButtonItem viewButtonItem;

		private DevExpress.XtraBars.BarButtonItem copyButtonItem;

		private DevExpress.XtraBars.BarButtonItem findButtonItem;

		private DevExpress.XtraBars.BarButtonItem deleteButtonItem;

		private DevExpress.XtraBars.BarButtonItem commentButtonItem;

		private DevExpress.XtraBars.BarDockControl barDockControlTop;

		private DevExpress.XtraBars.BarDockControl barDockControlBottom;

		private DevExpress.XtraBars.BarDockControl barDockControlLeft;

		private DevExpress.XtraBars.BarDockControl barDockControlRight;

		private DevExpress.XtraBars.BarButtonItem markReadButtonItem;

		private DevExpress.XtraBars.BarButtonItem markUnreadButtonItem;

		private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBar;

		/// <summary>
		/// Context menu attached to the tree list in InitComponent. It holds the same button items
		/// as the toolbar, so each visibility change applies to both.
		/// </summary>
		private DevExpress.XtraBars.PopupMenu Menu;

		#endregion

		/// <summary>
		/// True while the known toggle is up. IsArgsVisible compares this with each entry's
		/// IsKnown, so pressing the toggle switches the list from known entries to unknown ones.
		/// </summary>
		private bool ShowKnownItems
		{
			get { return !knownButtonItem.Down; }
		}

		#region Constructor And Initialization
		/// <summary>
		/// The order matters. InitializeComponent creates the controls that InitComponent and
		/// InitHandler configure, and RegisterHandlers runs last, so no module event handler exists
		/// before the tree list and buttons do.
		/// </summary>
		public CtrlCalendarLog()
		{
			server = ServerProvider.Server;

			InitializeComponent();

			InitComponent();

			InitHandler();

			RegisterHandlers();

		}

		private void InitComponent()
		{
			// Layout is suspended while many properties change, then resumed without forcing an
			// immediate layout pass.
			this.SuspendLayout();

			// The bar manager shares ControlIconList.ImageList, so every ImageIndex set below
			// indexes that same list.
			this.barManager.Images = ControlIconList.ImageList;

			calendarIconIndex = ControlIconList.Calendar;
			meetingIconIndex = ControlIconList.MeetingList;
			appointmentIconIndex = ControlIconList.AppointmentList;
			meetingCommentIconIndex = ControlIconList.MeetingComment;
			calendarCommentIconIndex = ControlIconList.CalendarComment;
			knownIconIndex = ControlIconList.Known;
			unknownIconIndex = ControlIconList.Unknown;
			this.deleteButtonItem.ImageIndex = ControlIconList.Remove;
			this.knownButtonItem.ImageIndex = ControlIconList.Known;
			this.findButtonItem.ImageIndex = ControlIconList.FindEntity;
			this.copyButtonItem.ImageIndex = ControlIconList.Copy;
			this.viewButtonItem.ImageIndex = ControlIconList.Open;
			this.commentButtonItem.ImageIndex = ControlIconList.Comment;

			// These settings override the designer's false values for EnableHighlight and
			// EnableKeyEvents. The handlers for KeyOpen, KeyDelete and NodesHighlighted are wired
			// in InitHandler.
			TreeList.EnableHighlight = true;
			TreeList.EnableKeyEvents = true;
			TreeList.CurrentItemType = ItemType.Calendar;
			this.barManager.SetPopupContextMenu(TreeList, this.Menu);
			TreeList.AllowDrop = false;

			// At this point the toggle's ImageIndex was just set to Known, which equals
			// knownIconIndex, so the first caption is the show-known text.
			RefreshLanguage();

			this.ResumeLayout(false);
		}

		private void InitHandler()
		{
			// Loading is deferred until the control is fully painted, and the control passes
			// itself as the host for LoadData.
			this.FullyPainted += (o, s) => { TreeList.LoadData(this); };
			TreeList.AsyncFocusedNodeChanged += TreeListAsyncFocusedNodeChanged;
			TreeList.AsyncSelectionChanged += TreeListAsyncSelectionChanged;
			TreeList.CustomDrawColumnHeader += TreeListCustomDrawColumnHeader;
			TreeList.KeyOpen += TreeListKeyOpen;
			TreeList.KeyDelete += TreeListKeyDelete;
			// Highlighted nodes are sent on to MarkReadWorker through TreeListMarkRead.
			TreeList.NodesHighlighted += TreeListMarkRead;
			this.viewButtonItem.ItemClick += MenuClick;
			this.findButtonItem.ItemClick += MenuClick;
			this.copyButtonItem.ItemClick += MenuClick;
			// The known toggle is handled on DownChanged rather than ItemClick, so every change of
			// Down, including one made in code, re-runs the filter through MenuClick.
			this.knownButtonItem.DownChanged += MenuClick;
			this.deleteButtonItem.ItemClick += MenuClick;
			this.markReadButtonItem.ItemClick += MenuClick;
			this.markUnreadButtonItem.ItemClick += MenuClick;
			this.commentButtonItem.ItemClick += MenuClick;

			// Removed again in Dispose. The event may arrive off the UI thread, and
			// LanguageChanged handles that case.
			LanguageService.LanguageChanged += LanguageChanged;
		}

		/// <summary>
		/// Registers for the module-wide add, group, update, delete, comment and connection events,
		/// and for the log panel's Show event. DisposeModule removes each one, so any registration
		/// added here needs a matching removal there.
		/// </summary>
		public override void RegisterHandlers()
		{
			ModuleInfoCollection.DefaultModule.AddSupportedEvent(ModuleEvents.Add, this.HandleAddCalendarLogEvent, false);
			ModuleInfoCollection.DefaultModule.AddSupportedEvent(ModuleEvents.Group, this.HandleAddCalendarGroupLogEvent, false);
			ModuleInfoCollection.DefaultModule.AddSupportedEvent(ModuleEvents.Update, this.HandleUpdateCalendarLogEvent, false);
			ModuleInfoCollection.DefaultModule.AddSupportedEvent(ModuleEvents.Delete, this.HandleDeleteCalendarLogEvent, false);

            Events.AddSupportedEvent(Modules.LogPanelModule, ModuleEvents.Show, this.HandleShowTabPageEvent);
            ModuleInfoCollection.DefaultModule.AddSupportedEvent(ModuleEvents.UpdateComment, this.HandleUpdateCommentEvent, false);

			ModuleInfoCollection.DefaultModule.AddSupportedEvent(ModuleEvents.ConnectionStatus, this.HandleConnectionStatusEvent, false);
        }

		public CtrlBaseTreeList<NewCalendarEventArgs> TreeList
		{
			get { return logTreeList; }
			private set { logTreeList = value; }
		}
		#endregion

		#region ITreeListHost Members

		/// <summary>
		/// Runs the initial load of CalendarDB entries through a LoadWorker, with the main form as
		/// its owner. A failure is logged and shown in a message box rather than thrown to the tree
		/// list.
		/// </summary>
		public void InitArgs()
		{
			try
			{
				loadWorker = new LoadWorker(this, server.CalendarDB);
				loadWorker.Run(true, true, false, Global.Global.FrmMain);
			}
			catch (Exception exp)
			{
				_logger.LogError(exp, "Failed to init {0}", ItemType.Calendar.ToString().ToLower());
				PELDEBEXMessageBox.Show(string.Format("Failed to init {0}.\n\n{1}", ItemType.Calendar.ToString().ToLower(), exp));
			}
		}

		/// <summary>
		/// Runs after loading. It applies the known filter, replaces the placeholder captions,
		/// creates and resets the upload counter, and focuses the top node. uploadWorker exists
		/// only from this point on.
		/// </summary>
		public void AfterInit()
		{
			try
			{
				Menu_ResetFilter();

				RefreshSubjectColumn();

				this.uploadWorker = new CountWorker<NewCalendarEventArgs>(ItemType.Calendar, TreeList);
				this.uploadWorker.ResetCount();

				TreeList.MoveFocusToTop();
			}
			catch (Exception exp)
			{
				_logger.LogError(exp, "Failed to init {0}", ItemType.Calendar.ToString().ToLower());
				PELDEBEXMessageBox.Show(string.Format("Failed to init {0}.\n\n{1}", ItemType.Calendar.ToString().ToLower(), exp));
			}
		}

		/// <summary>
		/// Fills one row using the columns defined in GetDataTable. It always returns true.
		/// </summary>
		public bool GetDataRow(NewCalendarEventArgs log, DataRow row)
		{
			row["UID"] = log.UID;
			row["PARENTID"] = log.ParentID;
			row["IMAGE"] = log.ImageIndex;

			int iIconIndex;

			// Picking the icon: meetings use the meeting pair and every other type uses the
			// appointment pair, and a non-empty CommentId selects the comment variant. For
			// example, a Meeting with a comment gets meetingCommentIconIndex. An appointment
			// without one gets appointmentIconIndex, and with one it gets
			// calendarCommentIconIndex.
			if (log.Calendar.CalendarType == CalendarType.Meeting)
			{
				iIconIndex = log.CommentId != Guid.Empty ? meetingCommentIconIndex : meetingIconIndex;
			}
			else
			{
				iIconIndex = log.CommentId != Guid.Empty ? calendarCommentIconIndex : appointmentIconIndex;
			}

			// ICON holds the Image object taken from the shared list. IMAGE holds the entry's own
			// ImageIndex unchanged.
			row["ICON"] = ControlIconList.ImageList.Images[iIconIndex];

			row["COL1"] = log.Calendar.Subject;
			
			if(log.Calendar.RecurrenceId != Guid.Empty)
			{
				DateTime startTime = DateTime.MinValue;
				DateTime endTime = DateTime.MinValue;

				if(startTime != DateTime.MinValue && endTime != DateTime.MinValue)
				{
					log.Calendar.StartTime = startTime;
					log.Calendar.EndTime = endTime;
				}
			}

			// Start and end times are converted with ToLocalTime, which treats a value of
			// Unspecified kind as UTC. CustomizeColumns sets how both columns are displayed.
			row["COL2"] = log.Calendar.StartTime.ToLocalTime();
			row["COL3"] = log.Calendar.EndTime.ToLocalTime();
			row["COL4"] = log.Calendar.Location;
			// Category name for the entry's VisualLabelId. An id with no match, or a failed
			// lookup, gives an empty string.
			row["COL5"] = GetCategoryName(log.Calendar.VisualLabelId);

			return true;
		}

		/// <summary>
		/// Searches the cached list in order and takes the first category whose Id matches. If
		/// reading the categories throws, or the list comes back null so the loop throws, the error
		/// is logged and _categoryList stays null, so the next call tries again.
		/// </summary>
		private string GetCategoryName(Guid catgoryId)
		{
			string catgoryName = string.Empty;

			try
			{
				if (_categoryList == null)
				{
					_categoryList = ServerProvider.Server.CalendarCategoryDB.ReadAll();
				}

				foreach (var category in _categoryList)
				{
					if (category.Id == catgoryId)
					{
						catgoryName = category.Name;
						break;
					}
				}
			}
			catch (Exception exp)
			{
				_logger.LogError(exp, "Failed to get calendar category [{0}]", catgoryId);
			}
			return catgoryName;
		}

		/// <summary>
		/// Data source schema. UID is the primary key, so the DataTable rejects a second row with
		/// the same UID. Column names here must match the ones used in GetDataRow,
		/// CustomizeColumns, RefreshSubjectColumn and TreeListCustomDrawColumnHeader.
		/// </summary>
		public DataTable GetDataTable()
		{
			DataTable table = new DataTable("TableCalendarLog");
			table.PrimaryKey = new[] { table.Columns.Add("UID", typeof(string)) };
			table.Columns.Add("PARENTID", typeof(string));
			table.Columns.Add("IMAGE", typeof(int));
			table.Columns.Add("ICON", typeof(Image));
			table.Columns.Add("COL1", typeof(string));
			table.Columns.Add("COL2", typeof(DateTime));
			table.Columns.Add("COL3", typeof(DateTime));
			table.Columns.Add("COL4", typeof(string));
			table.Columns.Add("COL5", typeof(string));

			return table;
		}

		/// <summary>
		/// Sets up the icon column as a fixed, read-only picture column 20 pixels wide that cannot
		/// be moved, sized, sorted or customized. Its header is painted by
		/// TreeListCustomDrawColumnHeader. The COLn captions are placeholders that
		/// RefreshSubjectColumn replaces with localized text.
		/// </summary>
		public void CustomizeColumns()
		{
			RepositoryItemPictureEdit picture = new RepositoryItemPictureEdit { BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder, SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Clip, Name = "picture" };

			TreeList.Columns["ICON"].ColumnEdit = picture;
			TreeList.Columns["ICON"].Caption = "　";
			TreeList.Columns["ICON"].Width = 20;
			TreeList.Columns["ICON"].OptionsColumn.AllowEdit = false;
			TreeList.Columns["ICON"].OptionsColumn.AllowFocus = false;
			TreeList.Columns["ICON"].OptionsColumn.AllowMove = false;
			TreeList.Columns["ICON"].OptionsColumn.AllowMoveToCustomizationForm = false;
			TreeList.Columns["ICON"].OptionsColumn.AllowSize = false;
			TreeList.Columns["ICON"].OptionsColumn.AllowSort = false;
			TreeList.Columns["ICON"].OptionsColumn.FixedWidth = true;
			TreeList.Columns["ICON"].OptionsColumn.ReadOnly = true;
			TreeList.Columns["ICON"].OptionsColumn.ShowInCustomizationForm = false;

			TreeList.Columns["COL1"].Caption = "COL1";
			TreeList.Columns["COL1"].Width = 200;

			TreeList.Columns["COL2"].Caption = "COL2";
			// Start and end use the same date-time pattern, so the two columns line up when
			// compared.
			TreeList.Columns["COL2"].Format.FormatType = FormatType.DateTime;
			TreeList.Columns["COL2"].Format.FormatString = "yyyy/MM/dd HH:mm";

			TreeList.Columns["COL3"].Caption = "COL3";
			TreeList.Columns["COL3"].Format.FormatType = FormatType.DateTime;
			TreeList.Columns["COL3"].Format.FormatString = "yyyy/MM/dd HH:mm";

			TreeList.Columns["COL4"].Caption = "COL4";

			TreeList.Columns["COL5"].Caption = "COL5";

			// The default sort is by start time, newest first. It applies only when no column is
			// sorted yet, so an existing sort is kept.
			if (TreeList.SortedColumnCount == 0)
			{
				TreeList.Columns["COL2"].SortOrder = System.Windows.Forms.SortOrder.Descending;
			}
		}

		/// <summary>
		/// For example, with the toggle up, ShowKnownItems is true, so an entry with IsKnown true
		/// is shown and one with false is hidden. Pressing the toggle reverses this.
		/// </summary>
		public bool IsArgsVisible(NewCalendarEventArgs args)
		{
			return args.IsKnown == ShowKnownItems;
		}

		public bool IsFilteringAllowed()
		{
			return false;
		}
		#endregion

		#region HandleEvent
		/// <summary>
		/// A recurrence series master is not listed. Any other entry is added and reported to the
		/// status panel as an Upload request. Both paths return null.
		/// </summary>
		private System.EventArgs HandleAddCalendarLogEvent(string eventName, object sender, System.EventArgs args)
		{
			NewCalendarEventArgs logArgs = (NewCalendarEventArgs)args;
			if (logArgs.Calendar.RecurrenceType == RecurrenceType.RecurrenceSeries)
			{
				return null;
			}

			TreeList.AddArgs(logArgs);
			List<RequestInfo> requests = new List<RequestInfo>
										{new RequestInfo(TreeList, RequestType.Upload, ItemType.Calendar, logArgs.Calendar.Id, null, logArgs)};
			Actions.PerformAction(Modules.StatusPanelModule, Actions.CalendarRequestStatusUpdate, Modules.CalendarLogModule, new RequestEventArgs(requests));

			return null;
		}

		/// <summary>
		/// Bulk add with IfLoading set for the whole range. The finally block clears it even if
		/// AddArgsRange throws.
		/// </summary>
		private System.EventArgs HandleAddCalendarGroupLogEvent(string eventName, object sender, System.EventArgs args)
		{
			NewCalendarCollection logArgs = (NewCalendarCollection)args;
			TreeList.IfLoading = true;
			try
			{
				TreeList.AddArgsRange(logArgs.Args, false);
			}
			finally
			{
				TreeList.IfLoading = false;
			}
			return null;
		}

		/// <summary>
		/// Finds the listed entry by UID and returns EventArgs.Empty if it is not shown. If its
		/// binary file is on disk, the file is deleted and the path cleared; otherwise an Upload
		/// request is sent. Either way the row is then updated and an Update request carrying
		/// ItemNew goes to the status panel.
		/// </summary>
		private System.EventArgs HandleUpdateCalendarLogEvent(string eventName, object sender, System.EventArgs args)
		{
			UpdateCalendarArgs calenderArgs = (UpdateCalendarArgs)args;

			NewCalendarEventArgs logArgs = TreeList.FindArgs(calenderArgs.Args.UID);
			if (logArgs == null)
			{
				return System.EventArgs.Empty;
			}

			if (Disk.IsValidFile(logArgs.BinaryFilePath))
			{
				File.Delete(logArgs.BinaryFilePath);
				logArgs.BinaryFilePath = null;
			}
			else
			{
				List<RequestInfo> requests = new List<RequestInfo>
											{
											new RequestInfo(TreeList, RequestType.Upload, ItemType.Calendar, logArgs.Calendar.Id, null, logArgs)
											};
				Actions.PerformAction(Modules.StatusPanelModule, Actions.CalendarRequestStatusUpdate, Modules.CalendarLogModule, new RequestEventArgs(requests));
			}

			TreeList.UpdateArgs(calenderArgs.Args, false, true);

			// If the changed entry is the focused one, the button states and the viewer are
			// rebuilt from its new data.
			if (TreeList.FocusedArgs != null && TreeList.FocusedArgs.UID == logArgs.UID)
			{
				Menu_RefreshItemStatus();
				TreeListAsyncFocusedNodeChanged(this, null);
			}

			List<RequestInfo> requestInfos = new List<RequestInfo>
										{
                                            new RequestInfo(TreeList, RequestType.Update, ItemType.Calendar, logArgs.Calendar.Id, calenderArgs.ItemNew, logArgs)
										};
            Actions.PerformAction(Modules.StatusPanelModule, Actions.CalendarRequestStatusUpdate, Modules.CalendarLogModule, new RequestEventArgs(requestInfos));

			return null;
		}

		/// <summary>
		/// Handles a deletion reported by another module. It removes the local binary file, clears
		/// the viewer, removes the row, and runs a RemoveWorker for that single entry. An entry
		/// that is not listed returns EventArgs.Empty, and a worker failure is only logged.
		/// </summary>
		private System.EventArgs HandleDeleteCalendarLogEvent(string eventName, object sender, System.EventArgs args)
		{
            NewCalendarEventArgs deleteArgs = (NewCalendarEventArgs)args;

			NewCalendarEventArgs logTemp = TreeList.FindArgs(deleteArgs.UID);
			if (logTemp == null)
			{
				return System.EventArgs.Empty;
			}

			if (Disk.IsValidFile(logTemp.BinaryFilePath))
			{
				File.Delete(logTemp.BinaryFilePath);
				logTemp.BinaryFilePath = null;
			}

			// The viewer is cleared whether or not the deleted entry was the one being shown.
			Actions.PerformAction(Modules.ViewerPanelModule, Actions.ClearCalendarViewer, this, null);

			TreeList.RemoveArgs(logTemp);

			try
			{
				IList<NewCalendarEventArgs> removeArgs = new List<NewCalendarEventArgs>();
				removeArgs.Add(logTemp);
				RemoveWorker worker = new RemoveWorker(TreeList);
				worker.Run(removeArgs);
			}
			catch (Exception exp)
			{
				_logger.LogError(exp, "CtrlCalendarLog.Menu_DeleteSelection failed");
			}

			return null;
		}

		/// <summary>
		/// Skips updates sent by this tree list itself. It also skips args whose runtime type is
		/// not exactly ItemUpdatedEventArgs&lt;NewCalendarEventArgs&gt;, because the exact type
		/// comparison rejects subclasses.
		/// </summary>
		private System.EventArgs HandleUpdateCommentEvent(string eventName, object sender, System.EventArgs args)
		{
			if (sender == TreeList) return System.EventArgs.Empty;

			if (args.GetType() != typeof(ItemUpdatedEventArgs<NewCalendarEventArgs>))
				return System.EventArgs.Empty;

            ItemUpdatedEventArgs<NewCalendarEventArgs> updateItem = (ItemUpdatedEventArgs<NewCalendarEventArgs>)args;

			# region Update the calendar log panel

            for (int i = 0; i < updateItem.Args.Count; i++)
			{
                NewCalendarEventArgs newItem = updateItem.Args[i];
				NewCalendarEventArgs logArg = TreeList.FindArgs(newItem.UID);

				// Updates for entries that are not in this list are skipped one by one, so a mixed
				// batch still applies to the listed ones.
				if (logArg == null)
				{
					continue;
				}

                // Each update kind copies one field onto the listed entry and refreshes its row.
                // Known is the only case that passes true as the first UpdateArgs flag, and
                // IsKnown is the field IsArgsVisible filters on.
                switch (updateItem.Type)
				{
                    case ItemUpdatedType.Comment:
						logArg.CommentId = newItem.CommentId;
						TreeList.UpdateArgs(logArg, false, true);
						break;
                    // A Binary update stores the downloaded path and also marks the entry read if
                    // it was unread.
                    case ItemUpdatedType.Binary:
						logArg.BinaryFilePath = newItem.BinaryFilePath;
						if (!logArg.IsRead)
						{
							logArg.IsRead = true;
							TreeList.UpdateArgs(logArg, false, false);
						}
						else
						{
							TreeList.UpdateArgs(logArg, false, false);
						}
						break;

                    case ItemUpdatedType.Known:
						logArg.IsKnown = newItem.IsKnown;
						TreeList.UpdateArgs(logArg, true, false);
						break;
					case ItemUpdatedType.Read:
                        logArg.IsRead = newItem.IsRead;
						TreeList.UpdateArgs(logArg, false, false);
						break;

					default:
						break;
				}
			}
			# endregion

			return null;
		}
		
		/// <summary>
		/// Only the NoteTab type re-runs the focus and selection handling, which reloads the viewer
		/// and the button states. Any other tab returns EventArgs.Empty.
		/// </summary>
		private System.EventArgs HandleShowTabPageEvent(string eventName, object sender, System.EventArgs args)
		{
            if (((ShowTabPageEventArgs)args).Type != TabPage.NoteTab)
				return System.EventArgs.Empty;

			TreeListAsyncFocusedNodeChanged(this, null);
			TreeListAsyncSelectionChanged(this, null);

			return null;
		}

		/// <summary>
		/// After a reconnect, reloads the entries with a LoadWorker that has all flags off and no
		/// owner form, inside an IfLoading block, and then resets the upload count. FrmProgress is
		/// optional and is stepped only when it is present.
		/// </summary>
		private System.EventArgs HandleConnectionStatusEvent(string actionName, object sender, System.EventArgs args)
		{
			ConnectionStatusEventArgs connectArgs = (ConnectionStatusEventArgs)args;
			_logger.LogDebug("Reconnect Calendar Log server");
			if (connectArgs.FrmProgress != null)
			{
				connectArgs.FrmProgress.Step("Reconnect Calendar Log server");
			}

			TreeList.IfLoading = true;
			try
			{
				LoadWorker worker = new LoadWorker(this, server.CalendarDB);
				worker.Run(false, false, false, null);
			}
			finally
			{
				TreeList.IfLoading = false;
			}
			this.uploadWorker.ResetCount();
			return null;
		}

		#endregion
		#region MenuAction
		private void Menu_ResetFilter()
		{
			TreeList.RefreshFilter();
		}

		/// <summary>
		/// Runs after Down has changed. Caption and icon are set to offer the opposite view, for
		/// example Down shows the show-unknown text and icon. The filter is then re-run so
		/// IsArgsVisible applies the new ShowKnownItems.
		/// </summary>
		private void Menu_KnownState()
		{
			if (knownButtonItem.Down)
			{
				this.knownButtonItem.Caption = LanguageService.GetString(LanguageConstant.LOG_SHOW_UNKOWN);
				this.knownButtonItem.ImageIndex = unknownIconIndex;
			}
			else
			{
				this.knownButtonItem.Caption = LanguageService.GetString(LanguageConstant.LOG_SHOW_KOWN);
				this.knownButtonItem.ImageIndex = knownIconIndex;
			}
			Menu_ResetFilter();
			TreeList.Focus();
		}

		/// <summary>
		/// Recomputes the visibility of every selection button between BeginUpdate and EndUpdate.
		/// The finally block ensures EndUpdate runs even when a permission check throws.
		/// </summary>
		private void Menu_RefreshItemStatus()
		{
			barManager.BeginUpdate();

			try
			{
				commentButtonItem.Visibility = TreeList.Selection.Count == 1 ? BarItemVisibility.Always : BarItemVisibility.Never;

				// With nothing selected, every selection button ends up hidden: the four set here,
				// view by copying copy's value, and find and comment below, because both need
				// exactly one selected entry.
				if (TreeList.Selection.Count == 0)
				{
					markReadButtonItem.Visibility = markUnreadButtonItem.Visibility = deleteButtonItem.Visibility = copyButtonItem.Visibility = BarItemVisibility.Never;
					viewButtonItem.Visibility = copyButtonItem.Visibility;
				}
				else
				{
					viewButtonItem.Visibility = copyButtonItem.Visibility = BarItemVisibility.Always;
					deleteButtonItem.Visibility = PermissionDB.IsAuthorized(TreeList.SelectionArgs.ToArray(), AccessRight.Delete) ? BarItemVisibility.Always : BarItemVisibility.Never;

					// Scanning the read state: selecting one read and one unread entry clears both
					// flags, so Mark Read and Mark Unread both show, given Update rights. If all
					// selected entries are read, only Mark Unread shows.
					bool isAllRead = true;
					bool isAllUnread = true;

					for (int i = 0; i < TreeList.Selection.Count; i++)
					{
						NewCalendarEventArgs args = TreeList.FindArgs(TreeList.Selection[i]);
						if (args.IsRead)
						{
							isAllUnread = false;
						}
						else
						{
							isAllRead = false;
						}
					}

					markReadButtonItem.Visibility = !isAllRead && PermissionDB.IsAuthorized(TreeList.SelectionArgs.ToArray(), AccessRight.Update) ? BarItemVisibility.Always : BarItemVisibility.Never;
					markUnreadButtonItem.Visibility = !isAllUnread && PermissionDB.IsAuthorized(TreeList.SelectionArgs.ToArray(), AccessRight.Update) ? BarItemVisibility.Always : BarItemVisibility.Never;
				}

				// Find linked item appears only in the known view, and only for a single
				// selection.
				findButtonItem.Visibility = ShowKnownItems ? BarItemVisibility.Always : BarItemVisibility.Never;
				if (TreeList.Selection.Count != 1)
				{
					findButtonItem.Visibility = BarItemVisibility.Never;
				}
				// Final visibility of the comment button: it needs the Comment feature enabled,
				// exactly one selected entry and Update rights.
				commentButtonItem.Visibility = Global.Global.IsEnabled(ClientFeatureType.Comment) && TreeList.Selection.Count == 1 && PermissionDB.IsAuthorized(TreeList.SelectionArgs.ToArray(), AccessRight.Update) ? BarItemVisibility.Always : BarItemVisibility.Never;
			}
			finally
			{
				barManager.EndUpdate();
			}
		}

		/// <summary>
		/// Confirms only when the selection has at least Prompt.LogItemsConfirmDelete entries. With
		/// a threshold of 5, deleting 4 entries skips the prompt and deleting 5 asks first. Any
		/// answer other than Yes cancels, and a RemoveWorker failure is logged and shown.
		/// </summary>
		private void Menu_DeleteSelection()
		{
            IList<NewCalendarEventArgs> args = TreeList.SelectionArgs;
			if (args.Count >= Prompt.LogItemsConfirmDelete)
			{
				if (PELDEBEXMessageBox.Show(this, string.Format(LanguageService.GetString(LanguageConstant.MR_DELETE), args.Count),
										LanguageService.GetString(LanguageConstant.NOW_DELETE), MessageBoxButtons.YesNo, MessageBoxIcon.Question) !=
					DialogResult.Yes)
				{
					return;
				}
			}

			try
			{
				RemoveWorker worker = new RemoveWorker(TreeList);
				worker.Run(args);
			}
			catch (Exception exp)
			{
				_logger.LogError(exp, "CtrlCalendarLog.Menu_DeleteSelection failed");
				string strMessage = LanguageService.GetString(LanguageConstant.XC_PROMPTDELETE);
				PELDEBEXMessageBox.Show(this, exp.Message, strMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Marking works through highlighting, and the second argument is !isRead, so Mark Read
		/// passes false and Mark Unread passes true. One entry goes through HighlightArgs and
		/// several go through HighlightArgsRange.
		/// </summary>
		private void Menu_ToggleReadState(bool isRead)
		{
			IList<NewCalendarEventArgs> args = TreeList.SelectionArgs;
			if (args.Count == 1)
			{
                TreeList.HighlightArgs(args[0], !isRead);
			}
			else
			{
                TreeList.HighlightArgsRange(args, !isRead);
			}
		}

        private void Menu_MarkReadArgs(IList<NewCalendarEventArgs> args)
		{
			try
			{
				MarkReadWorker worker = new MarkReadWorker(TreeList);
				worker.Run(args);
			}
			catch (Exception exp)
			{
				_logger.LogError(exp, "CtrlCalendarLog.Menu_MarkReadArgs failed");
				string strMessage = LanguageService.GetString(LanguageConstant.MARK_READ);
				PELDEBEXMessageBox.Show(this, exp.Message, strMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Uses the first selected entry, since the button shows only for a single selection, and
		/// lists that entry's relations. The left side of each relation is looked up and selected
		/// in the main form, so several relations lead to several selections, one after another.
		/// </summary>
		private void Menu_FindItem()
		{
			NewCalendarEventArgs selectedArgs = TreeList.SelectionArgs[0];
			IList<ItemRelation> entities = server.ItemRelationDB.ListAll(ItemType.Calendar, selectedArgs.Calendar.Id);
			if (entities != null && entities.Count > 0)
			{
				foreach (ItemRelation rel in entities)
				{
						Entity entity = new Entity(rel.LeftType, rel.LeftId);
						FindLinkedItem(entity);
				}
			}
		}

		/// <summary>
		/// A missing item shows the deleted warning and stops. Only the Job, Memo, Task and Open
		/// entity types are forwarded to the main form; any other type returns silently.
		/// </summary>
		private void FindLinkedItem(Entity entity)
		{
			IEntityItem item = CommonDB.GetEntityItem(entity);
			if (item == null)
			{
				PELDEBEXMessageBox.Show(LanguageService.GetString(LanguageConstant.DELETED), LanguageService.GetString(LanguageConstant.INFORM), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			EntityType eType;
			if (entity.EntityType == EntityType.Job)
				eType = EntityType.Job;
			else if (entity.EntityType == EntityType.Memo)
				eType = EntityType.Memo;
			else if (entity.EntityType == EntityType.Task)
				eType = EntityType.Task;
			else if (entity.EntityType == EntityType.Open)
				eType = EntityType.Open;
			else
				return;


			SelectItemsArgs selectArgs = new SelectItemsArgs(eType, new[] { item });
			Actions.PerformAction(Modules.MainFormModule, ModuleActions.SelectItems, this, selectArgs);
		}

		/// <summary>
		/// Copies the whole selection through CopyWorker, with the main form as owner. A failure is
		/// logged and shown as a warning.
		/// </summary>
		private void Menu_CopySelection()
		{
			IList<NewCalendarEventArgs> args = TreeList.SelectionArgs;

			try
			{
				CopyWorker worker = new CopyWorker(TreeList);
				worker.Run(args, true, true, Global.Global.FrmMain);
			}
			catch (Exception exp)
			{
				_logger.LogError(exp, "CtrlNoteLog.Menu_Copy failed");
				string strMessage = LanguageService.GetString(LanguageConstant.MENU_COPY);
				PELDEBEXMessageBox.Show(this, exp.Message, strMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// The Open button and the open key run OpenWorker on the whole selection. Showing the
		/// focused entry in the viewer is the separate, focus-driven path in Menu_ViewSelection.
		/// </summary>
		private void Menu_OpenSelection()
		{
            IList<NewCalendarEventArgs> args = TreeList.SelectionArgs;

			try
			{
				OpenWorker worker = new OpenWorker(TreeList);
				worker.Run(args, true, true, Global.Global.FrmMain);
			}
			catch (Exception exp)
			{
				_logger.LogError(exp, "CtrlCalendarLog.Menu_Open failed");
				string strMessage = LanguageService.GetString(LanguageConstant.XC_STARTINGS);
				PELDEBEXMessageBox.Show(this, exp.Message, strMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Shows the focused entry in the viewer. If nothing is focused, or its binary file is
		/// already on disk, any running download is cancelled and the viewer is updated at once,
		/// which clears it for null. Otherwise a download of that one entry starts, reusing an
		/// existing worker, and completion later calls Do_ViewFile.
		/// </summary>
		private void Menu_ViewSelection()
		{
			NewCalendarEventArgs currentLog = TreeList.FocusedArgs;
			// _currentLog is set before any early return, so progress events always refer to the
			// most recent request.
			_currentLog = currentLog;
			if (currentLog == null || Disk.IsValidFile(currentLog.BinaryFilePath))
			{
				if (_downloadWorker != null && _downloadWorker.InProgress)
				{
					_downloadWorker.Cancel();
				}
				Do_ViewFile(currentLog);
				return;
			}

			if (_downloadWorker == null)
			{
				_downloadWorker = new DownloadWorker(TreeList);
				_downloadWorker.WorkerCompleted += DownloadWorker_WorkerCompleted;
				_downloadWorker.WorkerException += DownloadWorker_WorkerException;
				_downloadWorker.WorkerProgress += DownloadWorker_WorkerProgress;
			}

			try
			{
				_downloadWorker.BeginRun(new List<NewCalendarEventArgs>
										{
											currentLog
										}, false, true);
			}
			catch (Exception exp)
			{
                _logger.LogError(exp, "Failed to open {0}");
				PELDEBEXMessageBox.Show(LanguageService.GetString(LanguageConstant.XC_FAILTOOPEN, LanguageService.GetString(LanguageConstant.OPEN).ToLower()),
										LanguageService.GetString(LanguageConstant.XC_PROMPTOPENING), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Progress for downloads whose total is under 51200 is not forwarded. For example, a total
		/// of 30000 returns at once, while a total of 200000 sends every step with its current and
		/// total values to the viewer panel.
		/// </summary>
		private void DownloadWorker_WorkerProgress(object sender, long currentValue, long totalValue, string description)
		{
			if (totalValue < 51200L) { return; }

			Actions.PerformAction(Modules.ViewerPanelModule, Actions.ShowProgress, this,
							new LoadingCalendarEventArgs(_currentLog.Calendar.Subject, _currentLog.Calendar.CreatedOn, totalValue,
														 currentValue));
		}

		private void DownloadWorker_WorkerException(object sender, Exception ex)
		{
			string strMessage = LanguageService.GetString(LanguageConstant.XC_PROMPTAPPLICATIONOPENING);
			PELDEBEXMessageBox.Show(this, ex.Message, strMessage, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		private delegate void DownloadResultHandler(bool ifSuccessful, List<NewCalendarEventArgs> ret);

		/// <summary>
		/// Clears _downloadWorker first, so the next view creates a new worker. If the call came
		/// from another thread, it posts the result to the UI thread with BeginInvoke and the
		/// cached delegate.
		/// </summary>
		private void DownloadWorker_WorkerCompleted(object sender, bool ifSuccessful, IList<NewCalendarEventArgs> ret)
		{
			_downloadWorker = null;
			if (InvokeRequired)
			{
				if (m_DownloadWorkerCompletedDelegate == null) { m_DownloadWorkerCompletedDelegate = Handle_DownloadWorker_WorkerCompleted; }
				this.BeginInvoke(m_DownloadWorkerCompletedDelegate, new object[] { ifSuccessful, ret });
				return;
			}

            Handle_DownloadWorker_WorkerCompleted(ifSuccessful, ret);
		}

        /// <summary>
        /// A failed download leaves the viewer as it is. An empty result clears it; otherwise the
        /// first returned entry is shown.
        /// </summary>
        private void Handle_DownloadWorker_WorkerCompleted(bool ifSuccessful, IList<NewCalendarEventArgs> ret)
		{
			if (!ifSuccessful) { return; }

			Do_ViewFile(ret.Count == 0 ? null : ret[0]);
		}

		private void Do_ViewFile(NewCalendarEventArgs currentLog)
		{
			if (currentLog != null)
			{
				_logger.LogDebug("_currentLog.BinaryFilePath:{0}", _currentLog.BinaryFilePath);
				Actions.PerformAction(Modules.ViewerPanelModule, Actions.ShowCalendarViewer, this, currentLog);
			}
			else
			{
				_logger.LogDebug("Log Is null.");
				Actions.PerformAction(Modules.ViewerPanelModule, Actions.ClearCalendarViewer, this, null);
			}
		}

		/// <summary>
		/// Shared handler for every button. It dispatches by comparing args.Item with each button
		/// and keeps a wait cursor up during the action. The previous cursor is restored even if
		/// the action throws. The known toggle reaches this method through DownChanged.
		/// </summary>
		private void MenuClick(object sender, ItemClickEventArgs args)
		{
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
                if (args.Item == this.markReadButtonItem)
				{
					Menu_ToggleReadState(true);
				}
                else if (args.Item == this.markUnreadButtonItem)
				{
					Menu_ToggleReadState(false);
				}
                else if (args.Item == this.knownButtonItem)
				{
					Menu_KnownState();
				}
                else if (args.Item == this.deleteButtonItem)
				{
					Menu_DeleteSelection();
				}
                else if (args.Item == this.findButtonItem)
				{
					Menu_FindItem();
				}
                else if (args.Item == this.copyButtonItem)
				{
					Menu_CopySelection();
				}
                else if (args.Item == this.viewButtonItem)
				{
					Menu_OpenSelection();
				}
                else if (args.Item == this.commentButtonItem)
				{
					Menu_CommentSelection();
				}
			}
			finally
			{
				Cursor.Current = oldCursor;
			}
		}

		/// <summary>
		/// Handle the operate about comment in LogPanel
		/// </summary>
		private void Menu_CommentSelection()
		{
			// The whole selection goes to CommentWorker, although the button is shown only when
			// exactly one entry is selected.
			IList<NewCalendarEventArgs> args = TreeList.SelectionArgs;

			try
			{
				CommentWorker worker = new CommentWorker(TreeList);
				worker.Run(args, true, true, Global.Global.FrmMain);
			}
			catch (Exception exp)
			{
				_logger.LogError(exp, "CtrlCalendarLog.Menu_CommentSelection Failed");

				PELDEBEXMessageBox.Show(LanguageService.GetString(LanguageConstant.XC_FAILTOOPEN, LanguageService.GetString(LanguageConstant.COMMENT).ToLower()),
										LanguageService.GetString(LanguageConstant.XC_PROMPTOPENING), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
        #endregion
		#region TreeListAction

		/// <summary>
		/// Does nothing until global loading has finished. After that it logs the focused entry's
		/// file path and refreshes the viewer through Menu_ViewSelection. Update and tab-show
		/// handlers also call it directly with null args.
		/// </summary>
		private void TreeListAsyncFocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs args)
		{
			if (!Global.Global.IsFinishedLoading) { return; }

			NewCalendarEventArgs logArgs = TreeList.FocusedArgs;
			if (logArgs == null)
			{
                _logger.LogDebug("CtrlCalendarLog::TreeListAsyncFocusedNodeChanged(None)");
			}
			else
			{
                _logger.LogDebug("CtrlCalendarLog::TreeListAsyncFocusedNodeChanged({0})", logArgs.BinaryFilePath);
			}

            this.Menu_ViewSelection();
        }

		private void TreeListAsyncSelectionChanged(object sender, EventArgs args)
		{
			this.Menu_RefreshItemStatus();
		}

		/// <summary>
		/// The open key does only what the Open button would do. It checks the button's visibility,
		/// which Menu_RefreshItemStatus keeps in step with the selection.
		/// </summary>
		private void TreeListKeyOpen(object sender, IList<NewCalendarEventArgs> args, KeyEventArgs e)
		{
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				if (viewButtonItem.Visibility == BarItemVisibility.Always)
				{
					Menu_OpenSelection();
				}
			}
			finally
			{
				Cursor.Current = oldCursor;
			}
		}

		/// <summary>
		/// Checks Delete rights itself and then also requires the Delete button to be visible, so
		/// the key and the button follow the same rules.
		/// </summary>
		private void TreeListKeyDelete(object sender, IList<NewCalendarEventArgs> args, KeyEventArgs e)
		{
			if (!PermissionDB.IsAuthorized(TreeList.SelectionArgs.ToArray(), AccessRight.Delete))
			{
				return;
			}

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				if (deleteButtonItem.Visibility == BarItemVisibility.Always)
				{
					Menu_DeleteSelection();
				}
			}
			finally
			{
				Cursor.Current = oldCursor;
			}
		}

        /// <summary>
        /// Copies the highlighted entries into a new list before handing them to MarkReadWorker.
        /// </summary>
        private void TreeListMarkRead(object sender, IList<NewCalendarEventArgs> keyArgs, KeyEventArgs e)
        {
            IList<NewCalendarEventArgs> args = new List<NewCalendarEventArgs>();
			for (int i = 0; i < keyArgs.Count; i++)
			{
                args.Add(keyArgs[i]);
			}
            Menu_MarkReadArgs(args);
        }
		#endregion

		#region OtherEvent
		/// <summary>
		/// Paints the ICON column header. It draws the default header, then the calendar icon at
		/// the top-left of the caption, and marks the event handled. Other columns, and the ICON
		/// column while it is sorted, keep the normal drawing.
		/// </summary>
		private void TreeListCustomDrawColumnHeader(object sender, CustomDrawColumnHeaderEventArgs args)
		{
			if (args.Column == null) { return; }
			if (args.Column.FieldName != "ICON") { return; }
			if (args.Column.SortOrder != System.Windows.Forms.SortOrder.None) { return; }
			args.Painter.DrawObject(args.ObjectArgs); // base drawing
			args.Graphics.DrawImageUnscaled(ControlIconList.ImageList.Images[calendarIconIndex], args.CaptionRect.Location);
			args.Handled = true;
		}
		#endregion

		/// <summary>
		/// May be raised off the UI thread. BeginInvoke queues RefreshData on the UI thread without
		/// blocking the caller.
		/// </summary>
		private void LanguageChanged(object sender, string language)
		{
			if (InvokeRequired)
			{
				this.BeginInvoke(new Action(this.RefreshData));
			}
			else
			{
				this.RefreshData();
			}
		}

		private void RefreshData()
		{
			RefreshLanguage();
			RefreshSubjectColumn();
		}

		/// <summary>
		/// The toggle caption follows the current icon rather than Down, which matches what
		/// Menu_KnownState set after the last change.
		/// </summary>
		private void RefreshLanguage()
		{
            if (this.knownButtonItem.ImageIndex == unknownIconIndex)
			{
				this.knownButtonItem.Caption = LanguageService.GetString(LanguageConstant.LOG_SHOW_UNKOWN);
			}
			else
			{
				this.knownButtonItem.Caption = LanguageService.GetString(LanguageConstant.LOG_SHOW_KOWN);
			}
            this.knownButtonItem.Hint = LanguageService.GetString(LanguageConstant.LOG_KNOWN_TOOLTIP);

            this.markReadButtonItem.Caption = LanguageService.GetString(LanguageConstant.MARK_READ);
            this.markReadButtonItem.Hint = LanguageService.GetString(LanguageConstant.LOG_MARK_READ_TOOLTIP);
            this.markUnreadButtonItem.Caption = LanguageService.GetString(LanguageConstant.MARK_UNREAD);
            this.markUnreadButtonItem.Hint = LanguageService.GetString(LanguageConstant.LOG_MARK_UNREAD_TOOLTIP);
            this.deleteButtonItem.Caption = LanguageService.GetString(LanguageConstant.DELETE_LOG);
            this.deleteButtonItem.Hint = LanguageService.GetString(LanguageConstant.LOG_DELETE_TOOLTIP);
            this.findButtonItem.Caption = LanguageService.GetString(LanguageConstant.LINKED_ITEM);
            this.findButtonItem.Hint = LanguageService.GetString(LanguageConstant.LOG_LINKED_ITEM_TOOLTIP);
            this.viewButtonItem.Caption = LanguageService.GetString(LanguageConstant.ITEM_OPEN);
            this.viewButtonItem.Hint = LanguageService.GetString(LanguageConstant.LOG_OPEN_TOOLTIP);
            this.commentButtonItem.Caption = LanguageService.GetString(LanguageConstant.TAB_COMMENT);
            this.commentButtonItem.Hint = LanguageService.GetString(LanguageConstant.LOG_COMMENT_TOOLTIP);
            this.copyButtonItem.Caption = LanguageService.GetString(LanguageConstant.MENU_COPY);
            this.copyButtonItem.Hint = LanguageService.GetString(LanguageConstant.LOG_COPY_TOOLTIP);
        }

		/// <summary>
		/// Replaces the placeholder captions with localized column names. The category caption
		/// comes from EntityName rather than the language service.
		/// </summary>
		private void RefreshSubjectColumn()
		{
            TreeList.Columns["COL1"].Caption = LanguageService.GetString(LanguageConstant.SUBJECT);
            TreeList.Columns["COL2"].Caption = LanguageService.GetString(LanguageConstant.STARTTIME);
            TreeList.Columns["COL3"].Caption = LanguageService.GetString(LanguageConstant.ENDTIME);
            TreeList.Columns["COL4"].Caption = LanguageService.GetString(LanguageConstant.LOCATION);
            TreeList.Columns["COL5"].Caption = EntityName.Category;
        }

		protected override void DisposeModule()
		{
			ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(ModuleEvents.Add, this.HandleAddCalendarLogEvent);
			ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(ModuleEvents.Group, this.HandleAddCalendarGroupLogEvent);
			ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(ModuleEvents.Update, this.HandleUpdateCalendarLogEvent);
			ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(ModuleEvents.Delete, this.HandleDeleteCalendarLogEvent);

			Events.RemoveSupportedEvent(Modules.LogPanelModule, ModuleEvents.Show, this.HandleShowTabPageEvent);
			ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(ModuleEvents.UpdateComment, this.HandleUpdateCommentEvent);

			ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(ModuleEvents.ConnectionStatus, this.HandleConnectionStatusEvent);
		}

		/// <summary>
		/// Unsubscribes from LanguageService first, so a language change after disposal no longer
		/// calls into this control, then disposes the designer components and the base control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				LanguageService.LanguageChanged -= LanguageChanged;
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Designer-built layout. The tree list fills the control, the toolbar is docked at the
		/// top, and the popup menu links the same button items as the toolbar. InitComponent later
		/// overrides some values set here, including EnableHighlight and EnableKeyEvents.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.barManager = new DevExpress.XtraBars.BarManager(this.components);
			this.toolBar = new DevExpress.XtraBars.Bar();
			this.knownButtonItem = new DevExpress.XtraBars.BarButtonItem();
			this.viewButtonItem = new DevExpress.XtraBars.BarButtonItem();
			this.copyButtonItem = new DevExpress.XtraBars.BarButtonItem();
			this.findButtonItem = new DevExpress.XtraBars.BarButtonItem();
			this.deleteButtonItem = new DevExpress.XtraBars.BarButtonItem();
			this.commentButtonItem = new DevExpress.XtraBars.BarButtonItem();
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.markReadButtonItem = new DevExpress.XtraBars.BarButtonItem();
			this.markUnreadButtonItem = new DevExpress.XtraBars.BarButtonItem();
			this.repositoryItemProgressBar = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
			this.logTreeList = new PELDEBEX.Library.BaseTreeList.CtrlBaseTreeList<PELDEBEX.Client.Framework.Calendar.Action.EventArgs.NewCalendarEventArgs>();
			this.Menu = new DevExpress.XtraBars.PopupMenu(this.components);
			((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.logTreeList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Menu)).BeginInit();
			this.SuspendLayout();
			// 
			// barManager
			// 
			this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
			this.toolBar});
			this.barManager.DockControls.Add(this.barDockControlTop);
			this.barManager.DockControls.Add(this.barDockControlBottom);
			this.barManager.DockControls.Add(this.barDockControlLeft);
			this.barManager.DockControls.Add(this.barDockControlRight);
			this.barManager.Form = this;
			this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
			this.knownButtonItem,
			this.copyButtonItem,
			this.deleteButtonItem,
			this.markReadButtonItem,
			this.markUnreadButtonItem,
			this.findButtonItem,
			this.viewButtonItem,
			this.commentButtonItem});
			this.barManager.MaxItemId = 13;
			this.barManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
			this.repositoryItemProgressBar});
			// 
			// toolBar
			// 
			this.toolBar.BarName = "Tools";
			this.toolBar.DockCol = 0;
			this.toolBar.DockRow = 0;
			this.toolBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.toolBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.knownButtonItem, DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph),
			new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.viewButtonItem, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
			new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.copyButtonItem, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
			new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.findButtonItem, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
			new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.deleteButtonItem, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
			new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.commentButtonItem, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard)});
			this.toolBar.OptionsBar.DisableClose = true;
			this.toolBar.OptionsBar.DisableCustomization = true;
			this.toolBar.OptionsBar.RotateWhenVertical = false;
			this.toolBar.OptionsBar.UseWholeRow = true;
			this.toolBar.Text = "Tools";
			// 
			// knownButtonItem
			// 
			this.knownButtonItem.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
			this.knownButtonItem.Caption = "Known";
			this.knownButtonItem.Id = 0;
			this.knownButtonItem.Name = "knownButtonItem";
			// 
			// viewButtonItem
			// 
			this.viewButtonItem.Caption = "Open";
			this.viewButtonItem.Id = 11;
			this.viewButtonItem.Name = "viewButtonItem";
			// 
			// copyButtonItem
			// 
			this.copyButtonItem.Caption = "Copy";
			this.copyButtonItem.Id = 10;
			this.copyButtonItem.Name = "copyButtonItem";
			// 
			// findButtonItem
			// 
			this.findButtonItem.Caption = "Linked Item";
			this.findButtonItem.Hint = "Find the linked item";
			this.findButtonItem.Id = 9;
			this.findButtonItem.Name = "findButtonItem";
			// 
			// deleteButtonItem
			// 
			this.deleteButtonItem.Caption = "Delete";
			this.deleteButtonItem.Hint = "Delete the log";
			this.deleteButtonItem.Id = 3;
			this.deleteButtonItem.Name = "deleteButtonItem";
			// 
			// commentButtonItem
			// 
			this.commentButtonItem.Caption = "Comment";
			this.commentButtonItem.Id = 12;
			this.commentButtonItem.Name = "commentButtonItem";
			// 
			// markReadButtonItem
			// 
			this.markReadButtonItem.Caption = "Mark Read";
			this.markReadButtonItem.Id = 4;
			this.markReadButtonItem.Name = "markReadButtonItem";
			// 
			// markUnreadButtonItem
			// 
			this.markUnreadButtonItem.Caption = "Mark Unread";
			this.markUnreadButtonItem.Id = 5;
			this.markUnreadButtonItem.Name = "markUnreadButtonItem";
			// 
			// repositoryItemProgressBar
			// 
			this.repositoryItemProgressBar.Name = "repositoryItemProgressBar";
			// 
			// logTreeList
			// 
			this.logTreeList.Appearance.Empty.BackColor = System.Drawing.Color.FromArgb(236, 246, 255);
			this.logTreeList.Appearance.Empty.Options.UseBackColor = true;
			this.logTreeList.Appearance.EvenRow.BackColor = System.Drawing.Color.FromArgb(236, 246, 255);
			this.logTreeList.Appearance.EvenRow.BorderColor = System.Drawing.Color.FromArgb(236, 246, 255);
			this.logTreeList.Appearance.EvenRow.ForeColor = System.Drawing.Color.Black;
			this.logTreeList.Appearance.EvenRow.Options.UseBackColor = true;
			this.logTreeList.Appearance.EvenRow.Options.UseBorderColor = true;
			this.logTreeList.Appearance.EvenRow.Options.UseForeColor = true;
			this.logTreeList.Appearance.FocusedCell.BackColor = System.Drawing.Color.White;
			this.logTreeList.Appearance.FocusedCell.ForeColor = System.Drawing.Color.Black;
			this.logTreeList.Appearance.FocusedCell.Options.UseBackColor = true;
			this.logTreeList.Appearance.FocusedCell.Options.UseForeColor = true;
			this.logTreeList.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(38, 109, 189);
			this.logTreeList.Appearance.FocusedRow.BorderColor = System.Drawing.Color.FromArgb(59, 139, 206);
			this.logTreeList.Appearance.FocusedRow.ForeColor = System.Drawing.Color.White;
			this.logTreeList.Appearance.FocusedRow.Options.UseBackColor = true;
			this.logTreeList.Appearance.FocusedRow.Options.UseBorderColor = true;
			this.logTreeList.Appearance.FocusedRow.Options.UseForeColor = true;
			this.logTreeList.Appearance.FooterPanel.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
			this.logTreeList.Appearance.FooterPanel.BorderColor = System.Drawing.Color.FromArgb(104, 184, 251);
			this.logTreeList.Appearance.FooterPanel.ForeColor = System.Drawing.Color.Black;
			this.logTreeList.Appearance.FooterPanel.Options.UseBackColor = true;
			this.logTreeList.Appearance.FooterPanel.Options.UseBorderColor = true;
			this.logTreeList.Appearance.FooterPanel.Options.UseForeColor = true;
			this.logTreeList.Appearance.GroupButton.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
			this.logTreeList.Appearance.GroupButton.BorderColor = System.Drawing.Color.FromArgb(104, 184, 251);
			this.logTreeList.Appearance.GroupButton.Options.UseBackColor = true;
			this.logTreeList.Appearance.GroupButton.Options.UseBorderColor = true;
			this.logTreeList.Appearance.GroupFooter.BackColor = System.Drawing.Color.FromArgb(170, 216, 254);
			this.logTreeList.Appearance.GroupFooter.BorderColor = System.Drawing.Color.FromArgb(170, 216, 254);
			this.logTreeList.Appearance.GroupFooter.ForeColor = System.Drawing.Color.Black;
			this.logTreeList.Appearance.GroupFooter.Options.UseBackColor = true;
			this.logTreeList.Appearance.GroupFooter.Options.UseBorderColor = true;
			this.logTreeList.Appearance.GroupFooter.Options.UseForeColor = true;
			this.logTreeList.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.FromArgb(105, 170, 225);
			this.logTreeList.Appearance.HideSelectionRow.BorderColor = System.Drawing.Color.FromArgb(83, 155, 215);
			this.logTreeList.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.FromArgb(236, 246, 255);
			this.logTreeList.Appearance.HideSelectionRow.Options.UseBackColor = true;
			this.logTreeList.Appearance.HideSelectionRow.Options.UseBorderColor = true;
			this.logTreeList.Appearance.HideSelectionRow.Options.UseForeColor = true;
			this.logTreeList.Appearance.HorzLine.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
			this.logTreeList.Appearance.HorzLine.Options.UseBackColor = true;
			this.logTreeList.Appearance.OddRow.BackColor = System.Drawing.Color.FromArgb(247, 251, 255);
			this.logTreeList.Appearance.OddRow.BorderColor = System.Drawing.Color.FromArgb(247, 251, 255);
			this.logTreeList.Appearance.OddRow.ForeColor = System.Drawing.Color.Black;
			this.logTreeList.Appearance.OddRow.Options.UseBackColor = true;
			this.logTreeList.Appearance.OddRow.Options.UseBorderColor = true;
			this.logTreeList.Appearance.OddRow.Options.UseForeColor = true;
			this.logTreeList.Appearance.Preview.ForeColor = System.Drawing.Color.FromArgb(83, 155, 215);
			this.logTreeList.Appearance.Preview.Options.UseForeColor = true;
			this.logTreeList.Appearance.Row.BackColor = System.Drawing.Color.FromArgb(247, 251, 255);
			this.logTreeList.Appearance.Row.ForeColor = System.Drawing.Color.Black;
			this.logTreeList.Appearance.Row.Options.UseBackColor = true;
			this.logTreeList.Appearance.Row.Options.UseForeColor = true;
			this.logTreeList.Appearance.SelectedRow.BackColor = System.Drawing.Color.FromArgb(83, 155, 215);
			this.logTreeList.Appearance.SelectedRow.ForeColor = System.Drawing.Color.White;
			this.logTreeList.Appearance.SelectedRow.Options.UseBackColor = true;
			this.logTreeList.Appearance.SelectedRow.Options.UseForeColor = true;
			this.logTreeList.Appearance.TreeLine.BackColor = System.Drawing.Color.FromArgb(59, 133, 195);
			this.logTreeList.Appearance.TreeLine.Options.UseBackColor = true;
			this.logTreeList.Appearance.VertLine.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
			this.logTreeList.Appearance.VertLine.Options.UseBackColor = true;
			this.logTreeList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.logTreeList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.logTreeList.EnableKeyEvents = false;
			this.logTreeList.EnableHighlight = false;
			this.logTreeList.IfLoading = false;
			this.logTreeList.Location = new System.Drawing.Point(0, 0);
			this.logTreeList.Name = "logTreeList";
			this.logTreeList.OptionsNavigation.AutoMoveRowFocus = true;
			this.logTreeList.OptionsBehavior.Editable = false;
			this.logTreeList.OptionsNavigation.MoveOnEdit = false;
			this.logTreeList.OptionsBehavior.ResizeNodes = false;
			this.logTreeList.OptionsMenu.EnableColumnMenu = false;
			this.logTreeList.OptionsMenu.EnableFooterMenu = false;
			this.logTreeList.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.logTreeList.OptionsSelection.MultiSelect = true;
			this.logTreeList.OptionsView.AutoCalcPreviewLineCount = true;
			this.logTreeList.OptionsView.EnableAppearanceEvenRow = true;
			this.logTreeList.OptionsView.EnableAppearanceOddRow = true;
			this.logTreeList.OptionsView.ShowButtons = false;
			this.logTreeList.OptionsView.FocusRectStyle = DevExpress.XtraTreeList.DrawFocusRectStyle.None;
			this.logTreeList.OptionsView.ShowIndicator = false;
			this.logTreeList.OptionsView.ShowPreview = true;
			this.logTreeList.OptionsView.ShowRoot = false;
			this.logTreeList.OptionsView.ShowVertLines = false;
			this.logTreeList.ShowButtonMode = DevExpress.XtraTreeList.ShowButtonModeEnum.ShowOnlyInEditor;
			this.logTreeList.Size = new System.Drawing.Size(408, 208);
			this.logTreeList.TabIndex = 9;
			// 
			// Menu
			// 
			this.Menu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.viewButtonItem),
			new DevExpress.XtraBars.LinkPersistInfo(this.copyButtonItem),
			new DevExpress.XtraBars.LinkPersistInfo(this.deleteButtonItem),
			new DevExpress.XtraBars.LinkPersistInfo(this.findButtonItem, true),
			new DevExpress.XtraBars.LinkPersistInfo(this.markReadButtonItem, true),
			new DevExpress.XtraBars.LinkPersistInfo(this.markUnreadButtonItem),
			new DevExpress.XtraBars.LinkPersistInfo(this.commentButtonItem)});
			this.Menu.Manager = this.barManager;
			this.Menu.Name = "Menu";
			// 
			// CtrlCalendarLog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.logTreeList);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.Name = "CtrlCalendarLog";
			this.Size = new System.Drawing.Size(408, 208);
			((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.logTreeList)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.Menu)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
