using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster.Calendar
{
	/// <summary>
	/// Kind of a calendar entry.
	/// </summary>
	public enum CalendarType
	{
		Appointment,
		Meeting
	}

	/// <summary>
	/// Place of a calendar entry in a recurrence: a single entry, one occurrence of a series, or the
	/// series master.
	/// </summary>
	public enum RecurrenceType
	{
		None,
		Occurrence,
		RecurrenceSeries
	}

	/// <summary>
	/// A calendar entry as the server stores it. Times are in UTC.
	/// </summary>
	public class Calendar
	{
		public Guid Id { get; set; }

		public string Subject { get; set; }

		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }

		public string Location { get; set; }

		/// <summary>
		/// Id of the entry's category; one that matches no category means none.
		/// </summary>
		public Guid VisualLabelId { get; set; }

		public CalendarType CalendarType { get; set; }

		/// <summary>
		/// Id of the series an occurrence belongs to; empty for an entry outside a series.
		/// </summary>
		public Guid RecurrenceId { get; set; }

		public RecurrenceType RecurrenceType { get; set; }

		public DateTime CreatedOn { get; set; }

		/// <summary>
		/// Id of the entry's comment; empty when it has none.
		/// </summary>
		public Guid CommentId { get; set; }
	}

	/// <summary>
	/// A calendar entry in one user's log, with that user's state of it.
	/// </summary>
	public class CalendarUser : Calendar
	{
		public ItemDirection ItemNewDirection { get; set; }

		public bool ItemNewIsKnown { get; set; }

		public bool ItemNewIsRead { get; set; }

		/// <summary>
		/// When the entry last changed in this user's log.
		/// </summary>
		public DateTime ItemNewTimestamp { get; set; }
	}

	/// <summary>
	/// Whether the user received the entry or sent it.
	/// </summary>
	public enum ItemDirection
	{
		Received,
		Sent
	}

	/// <summary>
	/// A named category that calendar entries are labelled with.
	/// </summary>
	public class CalendarCategory
	{
		public Guid Id { get; set; }

		public string Name { get; set; }
	}

	/// <summary>
	/// The server's calendar store.
	/// </summary>
	public interface ICalendarDB
	{
		/// <summary>
		/// Raised while Download transfers a calendar.
		/// </summary>
		event EventHandler<FileTransferEventArgs> OnProgress;

		/// <summary>
		/// The log entries of a user that changed after fromTimestamp.
		/// </summary>
		IList<CalendarUser> ReadAll(Guid userId, DateTime fromTimestamp, Guid loginUserId);

		/// <summary>
		/// Transfers a calendar into a local file and returns its path.
		/// </summary>
		string Download(Guid itemId);

		/// <summary>
		/// Stops the running transfer, which then fails.
		/// </summary>
		void CancelFileUpload();
	}

	/// <summary>
	/// The server's calendar categories.
	/// </summary>
	public interface ICalendarCategoryDB
	{
		IList<CalendarCategory> ReadAll();
	}
}
