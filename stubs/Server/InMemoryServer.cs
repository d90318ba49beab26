// Stand-in for the groupware server, which cannot be had: an in-process server that keeps its
// state in memory, loaded from an XML data file. Its licence part refuses every feature.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server replacement behind IClientImpl.
	/// </summary>
	public class InMemoryServer : IClientImpl, ICalendarDB, ICalendarCategoryDB, IItemRelationDB
	{
		private const int ChunkSize = 16384;

		private readonly ServerData m_data;

		private volatile bool m_cancelled;

		public InMemoryServer(ServerData data)
		{
			m_data = data;
		}

		/// <summary>
		/// A server over the data file at path.
		/// </summary>
		public static InMemoryServer Load(string path)
		{
			using (FileStream stream = File.OpenRead(path))
			{
				return new InMemoryServer((ServerData)new XmlSerializer(typeof(ServerData)).Deserialize(stream));
			}
		}

		public event EventHandler<FileTransferEventArgs> OnProgress;

		public ICalendarDB CalendarDB
		{
			get { return this; }
		}

		public ICalendarCategoryDB CalendarCategoryDB
		{
			get { return this; }
		}

		public IItemRelationDB ItemRelationDB
		{
			get { return this; }
		}

		#region Calendars

		/// <summary>
		/// The user's log entries changed after fromTimestamp; loginUserId is the user asking.
		/// </summary>
		public IList<CalendarUser> ReadAll(Guid userId, DateTime fromTimestamp, Guid loginUserId)
		{
			lock (m_data)
			{
				return m_data.Logs.Where(log => log.UserId == userId && log.Calendar.ItemNewTimestamp > fromTimestamp).Select(log => log.Calendar).ToList();
			}
		}

		/// <summary>
		/// Writes the calendar to a temporary file chunk by chunk, raising OnProgress after each.
		/// </summary>
		public string Download(Guid itemId)
		{
			m_cancelled = false;
			CalendarUser calendar;
			lock (m_data)
			{
				calendar = m_data.Logs.Select(log => log.Calendar).FirstOrDefault(c => c.Id == itemId);
			}
			if (calendar == null)
			{
				throw new InvalidOperationException("No calendar " + itemId);
			}

			MemoryStream content = new MemoryStream();
			new XmlSerializer(typeof(CalendarUser)).Serialize(content, calendar);
			byte[] bytes = content.ToArray();
			string path = Path.Combine(Path.GetTempPath(), itemId + ".xml");
			using (FileStream file = File.Create(path))
			{
				for (int done = 0; done < bytes.Length;)
				{
					if (m_cancelled)
					{
						throw new OperationCanceledException("Download cancelled");
					}
					int count = Math.Min(ChunkSize, bytes.Length - done);
					file.Write(bytes, done, count);
					done += count;
					OnProgress?.Invoke(this, new FileTransferEventArgs(done, bytes.Length, calendar.Subject));
				}
			}
			return path;
		}

		public void CancelFileUpload()
		{
			m_cancelled = true;
		}

		IList<CalendarCategory> ICalendarCategoryDB.ReadAll()
		{
			lock (m_data)
			{
				return m_data.Categories.ToList();
			}
		}

		#endregion

		#region Logs, rights and entities

		public void RemoveLogs(ItemType itemType, Guid userId, IList<Guid> itemIds)
		{
			lock (m_data)
			{
				m_data.Logs.RemoveAll(log => log.UserId == userId && itemIds.Contains(log.Calendar.Id));
			}
		}

		public void MarkRead(ItemType itemType, Guid userId, Guid itemId, bool isRead)
		{
			lock (m_data)
			{
				foreach (LogEntry log in m_data.Logs.Where(log => log.UserId == userId && log.Calendar.Id == itemId))
				{
					log.Calendar.ItemNewIsRead = isRead;
				}
			}
		}

		public AccessRight GetAccessRight(Guid userId, Guid itemId)
		{
			lock (m_data)
			{
				return m_data.Rights.Where(r => r.UserId == userId && r.ItemId == itemId).Aggregate(AccessRight.None, (all, r) => all | r.Rights);
			}
		}

		public IEntityItem GetEntityItem(Entity entity)
		{
			lock (m_data)
			{
				return m_data.Entities.FirstOrDefault(e => e.EntityType == entity.EntityType && e.Id == entity.Id);
			}
		}

		public IList<ItemRelation> ListAll(ItemType itemType, Guid itemId)
		{
			lock (m_data)
			{
				return m_data.Relations.Where(r => r.RightType == itemType && r.RightId == itemId).ToList();
			}
		}

		/// <summary>
		/// The licence replacement: it refuses every feature.
		/// </summary>
		public bool IsEnabled(ClientFeatureType feature)
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// The contents of the server's data file.
	/// </summary>
	[XmlRoot("Server")]
	public class ServerData
	{
		public List<LogEntry> Logs { get; set; } = new List<LogEntry>();

		public List<CalendarCategory> Categories { get; set; } = new List<CalendarCategory>();

		public List<ItemRelation> Relations { get; set; } = new List<ItemRelation>();

		public List<ItemRight> Rights { get; set; } = new List<ItemRight>();

		public List<EntityItem> Entities { get; set; } = new List<EntityItem>();
	}

	/// <summary>
	/// A calendar in one user's log.
	/// </summary>
	public class LogEntry
	{
		[XmlAttribute]
		public Guid UserId { get; set; }

		public CalendarUser Calendar { get; set; }
	}

	/// <summary>
	/// The rights of a user on an item.
	/// </summary>
	public class ItemRight
	{
		[XmlAttribute]
		public Guid UserId { get; set; }

		[XmlAttribute]
		public Guid ItemId { get; set; }

		[XmlAttribute]
		public AccessRight Rights { get; set; }
	}

	/// <summary>
	/// A business entity item (job, memo, task, open).
	/// </summary>
	public class EntityItem : IEntityItem
	{
		[XmlAttribute]
		public Guid Id { get; set; }

		[XmlAttribute]
		public EntityType EntityType { get; set; }
	}
}
