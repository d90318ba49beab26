using System;
using System.Collections.Generic;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Main.NewItemPanel;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
	/// <summary>
	/// An item of a log, as the tree lists and workers handle it.
	/// </summary>
	public class ItemEventArgs : System.EventArgs
	{
		/// <summary>
		/// The row key of the item in a tree list.
		/// </summary>
		public string UID
		{
			get { return ItemId.ToString(); }
		}

		public string ParentID { get; set; } = string.Empty;

		public int ImageIndex { get; set; }

		public Guid ItemId { get; set; }

		public bool IsRead { get; set; }

		public DateTime Timestamp { get; set; }

		/// <summary>
		/// The local file the item was downloaded to, if any.
		/// </summary>
		public string BinaryFilePath { get; set; }
	}
}

namespace PELDEBEX.Client.Framework.Calendar.Action.EventArgs
{
	/// <summary>
	/// A calendar entry of the login user's log.
	/// </summary>
	public class NewCalendarEventArgs : ItemEventArgs
	{
		public NewCalendarEventArgs(PELDEBEX.ServerCluster.Calendar.Calendar calendar, ItemDirection direction, bool isKnown, bool isRead, DateTime timestamp)
		{
			Calendar = calendar;
			ItemId = calendar.Id;
			CommentId = calendar.CommentId;
			Direction = direction;
			IsKnown = isKnown;
			IsRead = isRead;
			Timestamp = timestamp;
		}

		public PELDEBEX.ServerCluster.Calendar.Calendar Calendar { get; }

		public ItemDirection Direction { get; }

		public bool IsKnown { get; set; }

		public Guid CommentId { get; set; }
	}

	/// <summary>
	/// A batch of new calendar log entries.
	/// </summary>
	public class NewCalendarCollection : System.EventArgs
	{
		public NewCalendarCollection(IList<NewCalendarEventArgs> args)
		{
			Args = args;
		}

		public IList<NewCalendarEventArgs> Args { get; }
	}

	/// <summary>
	/// A calendar log entry that changed on the server.
	/// </summary>
	public class UpdateCalendarArgs : System.EventArgs
	{
		public UpdateCalendarArgs(NewCalendarEventArgs args, PELDEBEX.ServerCluster.Calendar.Calendar itemNew)
		{
			Args = args;
			ItemNew = itemNew;
		}

		public NewCalendarEventArgs Args { get; }

		public PELDEBEX.ServerCluster.Calendar.Calendar ItemNew { get; }
	}
}

namespace PELDEBEX.Client.Framework.Calendar.Viewer.EventArgs
{
	/// <summary>
	/// Progress of a calendar being loaded for the viewer.
	/// </summary>
	public class LoadingCalendarEventArgs : System.EventArgs
	{
		public LoadingCalendarEventArgs(string subject, DateTime createdOn, long totalValue, long currentValue)
		{
			Subject = subject;
			CreatedOn = createdOn;
			TotalValue = totalValue;
			CurrentValue = currentValue;
		}

		public string Subject { get; }

		public DateTime CreatedOn { get; }

		public long TotalValue { get; }

		public long CurrentValue { get; }
	}
}

namespace PELDEBEX.Client.Framework.Calendar.Editor.EventArgs
{
	/// <summary>
	/// Asks for a calendar to be shown from its downloaded file.
	/// </summary>
	public class ViewAppointmentArgs : System.EventArgs
	{
		public ViewAppointmentArgs(PELDEBEX.ServerCluster.Calendar.Calendar calendar, string filePath)
		{
			Calendar = calendar;
			FilePath = filePath;
		}

		public PELDEBEX.ServerCluster.Calendar.Calendar Calendar { get; }

		public string FilePath { get; }
	}
}

namespace PELDEBEX.Client.Framework.Background.Types
{
	/// <summary>
	/// What changed in an item-updated notice.
	/// </summary>
	public enum ItemUpdatedType
	{
		Comment,
		Binary,
		Known,
		Read
	}

	/// <summary>
	/// Kind of request shown in the status panel.
	/// </summary>
	public enum RequestType
	{
		Upload,
		Update
	}

	/// <summary>
	/// One request for the status panel.
	/// </summary>
	public class RequestInfo
	{
		public RequestInfo(object source, RequestType type, ItemType itemType, Guid itemId, object itemNew, System.EventArgs args)
		{
			Source = source;
			Type = type;
			ItemType = itemType;
			ItemId = itemId;
			ItemNew = itemNew;
			Args = args;
		}

		public object Source { get; }

		public RequestType Type { get; }

		public ItemType ItemType { get; }

		public Guid ItemId { get; }

		public object ItemNew { get; }

		public System.EventArgs Args { get; }
	}
}

namespace PELDEBEX.Client.Framework.Background.EventArgs
{
	/// <summary>
	/// Items of a log whose state changed.
	/// </summary>
	public class ItemUpdatedEventArgs<T> : System.EventArgs
	{
		public ItemUpdatedEventArgs(ItemUpdatedType type, IList<T> args)
		{
			Type = type;
			Args = args;
		}

		public ItemUpdatedType Type { get; }

		public IList<T> Args { get; }
	}

	/// <summary>
	/// Requests for the status panel.
	/// </summary>
	public class RequestEventArgs : System.EventArgs
	{
		public RequestEventArgs(IList<RequestInfo> requests)
		{
			Requests = requests;
		}

		public IList<RequestInfo> Requests { get; }
	}

	/// <summary>
	/// The connection to the server was made again.
	/// </summary>
	public class ConnectionStatusEventArgs : System.EventArgs
	{
		public ConnectionStatusEventArgs(FrmProgress frmProgress)
		{
			FrmProgress = frmProgress;
		}

		/// <summary>
		/// The progress form of the reconnect, if one is shown.
		/// </summary>
		public FrmProgress FrmProgress { get; }
	}
}

namespace PELDEBEX.Client.Framework.Main.NewItemPanel
{
	/// <summary>
	/// Tabs of the log panel.
	/// </summary>
	public enum TabPage
	{
		NoteTab,
		JobTab
	}
}

namespace PELDEBEX.Client.Framework.Main.PreviewPanel.EventArgs
{
	/// <summary>
	/// A tab of the log panel was shown.
	/// </summary>
	public class ShowTabPageEventArgs : System.EventArgs
	{
		public ShowTabPageEventArgs(TabPage type)
		{
			Type = type;
		}

		public TabPage Type { get; }
	}
}

namespace PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs
{
	/// <summary>
	/// Asks the main form to select items of an entity type.
	/// </summary>
	public class SelectItemsArgs : System.EventArgs
	{
		public SelectItemsArgs(EntityType type, IEntityItem[] items)
		{
			Type = type;
			Items = items;
		}

		public EntityType Type { get; }

		public IEntityItem[] Items { get; }
	}
}
