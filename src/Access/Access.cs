using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The client's connection to the server.
	/// </summary>
	public interface IClientImpl
	{
		ICalendarDB CalendarDB { get; }

		ICalendarCategoryDB CalendarCategoryDB { get; }

		IItemRelationDB ItemRelationDB { get; }

		/// <summary>
		/// Removes items from a user's log.
		/// </summary>
		void RemoveLogs(ItemType itemType, Guid userId, IList<Guid> itemIds);

		/// <summary>
		/// Stores whether a user has read an item of the log.
		/// </summary>
		void MarkRead(ItemType itemType, Guid userId, Guid itemId, bool isRead);

		/// <summary>
		/// The rights a user holds on an item.
		/// </summary>
		AccessRight GetAccessRight(Guid userId, Guid itemId);

		/// <summary>
		/// The item of an entity, or null when the entity no longer exists.
		/// </summary>
		IEntityItem GetEntityItem(Entity entity);

		/// <summary>
		/// Whether the licence enables a client feature.
		/// </summary>
		bool IsEnabled(ClientFeatureType feature);
	}

	/// <summary>
	/// Holds the connection to the server.
	/// </summary>
	public static class ServerProvider
	{
		public static IClientImpl Server { get; set; }
	}
}

namespace PELDEBEX.Client.Access.Cache.Shared
{
	/// <summary>
	/// The login user's rights on items.
	/// </summary>
	public static class PermissionDB
	{
		/// <summary>
		/// True only when the login user holds the right on every item.
		/// </summary>
		public static bool IsAuthorized(IEnumerable<ItemEventArgs> items, AccessRight right)
		{
			return items.All(item => (ServerProvider.Server.GetAccessRight(Global.Global.LoginUserId, item.ItemId) & right) == right);
		}
	}

	/// <summary>
	/// Entity items of the server.
	/// </summary>
	public static class CommonDB
	{
		/// <summary>
		/// The item of an entity, or null when it no longer exists.
		/// </summary>
		public static IEntityItem GetEntityItem(Entity entity)
		{
			return ServerProvider.Server.GetEntityItem(entity);
		}
	}
}
