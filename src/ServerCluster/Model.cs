using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Object
{
	/// <summary>
	/// Kind of item a log entry stands for.
	/// </summary>
	public enum ItemType
	{
		Calendar
	}
}

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// Kind of business entity an item can be linked to.
	/// </summary>
	public enum EntityType
	{
		Job,
		Memo,
		Task,
		Open,
		Calendar
	}

	/// <summary>
	/// Rights a user holds on an item.
	/// </summary>
	[Flags]
	public enum AccessRight
	{
		None = 0,
		Read = 1,
		Update = 2,
		Delete = 4
	}

	/// <summary>
	/// Names one business entity by its type and id.
	/// </summary>
	public class Entity
	{
		public Entity(EntityType entityType, Guid id)
		{
			EntityType = entityType;
			Id = id;
		}

		public EntityType EntityType { get; }

		public Guid Id { get; }
	}

	/// <summary>
	/// A business entity item as the server returns it.
	/// </summary>
	public interface IEntityItem
	{
		Guid Id { get; }
	}
}

namespace PELDEBEX.ServerCluster.Relation
{
	/// <summary>
	/// Links an entity (the left side) to an item (the right side).
	/// </summary>
	public class ItemRelation
	{
		public EntityType LeftType { get; set; }

		public Guid LeftId { get; set; }

		public ItemType RightType { get; set; }

		public Guid RightId { get; set; }
	}

	/// <summary>
	/// The server's item relations.
	/// </summary>
	public interface IItemRelationDB
	{
		/// <summary>
		/// The relations whose right side is the given item.
		/// </summary>
		IList<ItemRelation> ListAll(ItemType itemType, Guid itemId);
	}
}

namespace PELDEBEX.ServerCluster.Common
{
	/// <summary>
	/// Progress of a file transfer.
	/// </summary>
	public class FileTransferEventArgs : EventArgs
	{
		public FileTransferEventArgs(long bytesTransferred, long bytesTotal, string message)
		{
			BytesTransferred = bytesTransferred;
			BytesTotal = bytesTotal;
			Message = message;
		}

		public long BytesTransferred { get; }

		public long BytesTotal { get; }

		public string Message { get; }
	}
}

namespace PELDEBEX.ServerCluster.License
{
	/// <summary>
	/// Client features that the licence enables one by one.
	/// </summary>
	public enum ClientFeatureType
	{
		Comment
	}
}
