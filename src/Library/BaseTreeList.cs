using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Library.BaseTreeList
{
	/// <summary>
	/// Handles a key or highlight gesture on the given items of a tree list.
	/// </summary>
	public delegate void TreeListArgsEventHandler<T>(object sender, IList<T> args, KeyEventArgs e);

	/// <summary>
	/// What a control that shows its items in a CtrlBaseTreeList provides.
	/// </summary>
	public interface ITreeListHost<T> where T : ItemEventArgs
	{
		CtrlBaseTreeList<T> TreeList { get; }

		/// <summary>
		/// The table the rows are kept in; its UID column is the key.
		/// </summary>
		DataTable GetDataTable();

		void CustomizeColumns();

		/// <summary>
		/// Loads the items into the list.
		/// </summary>
		void InitArgs();

		void AfterInit();

		/// <summary>
		/// Fills a row from an item; false leaves the item without a row.
		/// </summary>
		bool GetDataRow(T args, DataRow row);

		bool IsArgsVisible(T args);

		bool IsFilteringAllowed();
	}

	/// <summary>
	/// A tree list that holds items by UID and shows a row for each item its host lets through.
	/// </summary>
	public class CtrlBaseTreeList<T> : TreeList where T : ItemEventArgs
	{
		#region Variable Declaration

		private readonly Dictionary<string, T> m_args = new Dictionary<string, T>();

		private ITreeListHost<T> m_host;

		private DataTable m_table;

		private Font m_highlightFont;

		#endregion

		public CtrlBaseTreeList()
		{
			FocusedNodeChanged += (o, e) => Post(() => AsyncFocusedNodeChanged?.Invoke(this, e));
			SelectionChanged += (o, e) => Post(() => AsyncSelectionChanged?.Invoke(this, e));
			NodeCellStyle += (o, e) =>
			{
				T args = FindArgs(e.Node);
				if (EnableHighlight && args != null && !args.IsRead)
				{
					e.Appearance.Font = m_highlightFont ?? (m_highlightFont = new Font(Font, FontStyle.Bold));
				}
			};
		}

		#region Events And Properties

		/// <summary>
		/// Raised on the UI thread after the focused row changed.
		/// </summary>
		public event FocusedNodeChangedEventHandler AsyncFocusedNodeChanged;

		/// <summary>
		/// Raised on the UI thread after the selection changed.
		/// </summary>
		public event EventHandler AsyncSelectionChanged;

		/// <summary>
		/// Enter on the list, with the selected items, when EnableKeyEvents is set.
		/// </summary>
		public event TreeListArgsEventHandler<T> KeyOpen;

		/// <summary>
		/// Delete on the list, with the selected items, when EnableKeyEvents is set.
		/// </summary>
		public event TreeListArgsEventHandler<T> KeyDelete;

		/// <summary>
		/// Items whose highlight (unread state) was changed.
		/// </summary>
		public event TreeListArgsEventHandler<T> NodesHighlighted;

		/// <summary>
		/// Shows unread items highlighted.
		/// </summary>
		public bool EnableHighlight { get; set; }

		public bool EnableKeyEvents { get; set; }

		/// <summary>
		/// Set while items are loaded in bulk; the async focus and selection events wait meanwhile.
		/// </summary>
		public bool IfLoading { get; set; }

		public ItemType CurrentItemType { get; set; }

		/// <summary>
		/// Every item of the list, shown or not.
		/// </summary>
		public ICollection<T> Args
		{
			get { return m_args.Values; }
		}

		public T FocusedArgs
		{
			get { return FocusedNode == null ? null : FindArgs(FocusedNode); }
		}

		public IList<T> SelectionArgs
		{
			get { return Selection.Select(FindArgs).ToList(); }
		}

		#endregion

		#region Items

		/// <summary>
		/// Builds the table from the host, then has the host load its items.
		/// </summary>
		public void LoadData(ITreeListHost<T> host)
		{
			m_host = host;
			m_table = host.GetDataTable();
			KeyFieldName = "UID";
			ParentFieldName = "PARENTID";
			ImageIndexFieldName = "IMAGE";
			DataSource = m_table;
			host.CustomizeColumns();
			host.InitArgs();
			host.AfterInit();
		}

		public void AddArgs(T args)
		{
			m_args[args.UID] = args;
			ShowArgs(args, true);
		}

		/// <summary>
		/// Adds items; ifReplace replaces items already held under the same UID, else they are kept.
		/// </summary>
		public void AddArgsRange(IList<T> args, bool ifReplace)
		{
			m_table.BeginLoadData();
			try
			{
				foreach (T item in args.Where(item => ifReplace || !m_args.ContainsKey(item.UID)))
				{
					AddArgs(item);
				}
			}
			finally
			{
				m_table.EndLoadData();
			}
		}

		/// <summary>
		/// Replaces the item held under its UID. ifFilter shows or hides its row as the host now
		/// says; ifRefreshRow fills its row again.
		/// </summary>
		public void UpdateArgs(T args, bool ifFilter, bool ifRefreshRow)
		{
			m_args[args.UID] = args;
			if (ifFilter)
			{
				ShowArgs(args, ifRefreshRow);
			}
			else if (ifRefreshRow)
			{
				DataRow row = m_table.Rows.Find(args.UID);
				if (row != null)
				{
					m_host.GetDataRow(args, row);
				}
			}
			Invalidate(true);
		}

		public void RemoveArgs(T args)
		{
			m_args.Remove(args.UID);
			DataRow row = m_table.Rows.Find(args.UID);
			if (row != null)
			{
				m_table.Rows.Remove(row);
			}
		}

		public T FindArgs(string uid)
		{
			T args;
			return uid != null && m_args.TryGetValue(uid, out args) ? args : null;
		}

		public T FindArgs(TreeListNode node)
		{
			return FindArgs(node.GetValue(KeyFieldName) as string);
		}

		/// <summary>
		/// Shows or hides each item's row as the host now says.
		/// </summary>
		public void RefreshFilter()
		{
			foreach (T args in m_args.Values)
			{
				ShowArgs(args, false);
			}
		}

		public void MoveFocusToTop()
		{
			MoveFirst();
		}

		/// <summary>
		/// Highlights an item (marks it unread) or removes its highlight (marks it read).
		/// </summary>
		public void HighlightArgs(T args, bool highlight)
		{
			HighlightArgsRange(new List<T> { args }, highlight);
		}

		public void HighlightArgsRange(IList<T> args, bool highlight)
		{
			foreach (T item in args)
			{
				item.IsRead = !highlight;
			}
			Invalidate(true);
			NodesHighlighted?.Invoke(this, args, null);
		}

		private void ShowArgs(T args, bool refreshRow)
		{
			DataRow row = m_table.Rows.Find(args.UID);
			if (!m_host.IsArgsVisible(args))
			{
				if (row != null)
				{
					m_table.Rows.Remove(row);
				}
			}
			else if (row == null)
			{
				row = m_table.NewRow();
				if (m_host.GetDataRow(args, row))
				{
					m_table.Rows.Add(row);
				}
			}
			else if (refreshRow)
			{
				m_host.GetDataRow(args, row);
			}
		}

		#endregion

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!EnableKeyEvents)
			{
				return;
			}
			if (e.KeyCode == Keys.Enter)
			{
				KeyOpen?.Invoke(this, SelectionArgs, e);
			}
			else if (e.KeyCode == Keys.Delete)
			{
				KeyDelete?.Invoke(this, SelectionArgs, e);
			}
		}

		private void Post(Action raise)
		{
			if (IfLoading)
			{
				return;
			}
			if (IsHandleCreated)
			{
				BeginInvoke(raise);
			}
			else
			{
				raise();
			}
		}
	}
}
