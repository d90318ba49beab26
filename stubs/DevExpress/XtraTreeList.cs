// Stand-in for the DevExpress WinForms controls (not served by any registry): written on plain WinForms from the calls this project makes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Look = DevExpress.Utils.AppearanceObject;

namespace DevExpress.XtraTreeList
{
	/// <summary>Focus frame (ignored).</summary>
	public enum DrawFocusRectStyle { None }
	/// <summary>Editor buttons (ignored).</summary>
	public enum ShowButtonModeEnum { ShowOnlyInEditor }

	/// <summary>Handles a focus change.</summary>
	public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
	/// <summary>Handles header painting.</summary>
	public delegate void CustomDrawColumnHeaderEventHandler(object sender, CustomDrawColumnHeaderEventArgs e);
	/// <summary>Handles cell styling.</summary>
	public delegate void GetCustomNodeCellStyleEventHandler(object sender, GetCustomNodeCellStyleEventArgs e);

	/// <summary>Old and new focused node.</summary>
	public class FocusedNodeChangedEventArgs : EventArgs
	{
		internal FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) { OldNode = oldNode; Node = node; }
		public TreeListNode OldNode { get; }
		public TreeListNode Node { get; }
	}

	/// <summary>A header being painted; Handled skips default paint.</summary>
	public class CustomDrawColumnHeaderEventArgs : EventArgs
	{
		internal CustomDrawColumnHeaderEventArgs(TreeListColumn column, DataGridViewCellPaintingEventArgs e) { Column = column; ObjectArgs = new ObjectInfoArgs(e); }
		public TreeListColumn Column { get; }
		public ObjectPainter Painter { get; } = new ObjectPainter();
		public ObjectInfoArgs ObjectArgs { get; }
		public Graphics Graphics => ObjectArgs.Args.Graphics;
		public Rectangle CaptionRect => Rectangle.Inflate(ObjectArgs.Args.CellBounds, -2, -2);
		public bool Handled { get; set; }
	}

	/// <summary>A cell being formatted; Appearance applies to it.</summary>
	public class GetCustomNodeCellStyleEventArgs : EventArgs
	{
		internal GetCustomNodeCellStyleEventArgs(TreeListNode node, TreeListColumn column) { Node = node; Column = column; }
		public TreeListNode Node { get; }
		public TreeListColumn Column { get; }
		public Look Appearance { get; } = new Look();
	}

	/// <summary>Navigation options.</summary>
	public class TreeListOptionsNavigation { public bool AutoMoveRowFocus { get; set; } public bool MoveOnEdit { get; set; } }
	/// <summary>Behavior options.</summary>
	public class TreeListOptionsBehavior { public bool Editable { get; set; } public bool ResizeNodes { get; set; } }
	/// <summary>Menu options.</summary>
	public class TreeListOptionsMenu { public bool EnableColumnMenu { get; set; } public bool EnableFooterMenu { get; set; } }
	/// <summary>Selection options; EndInit applies MultiSelect.</summary>
	public class TreeListOptionsSelection { public bool EnableAppearanceFocusedCell { get; set; } public bool MultiSelect { get; set; } }

	/// <summary>View options.</summary>
	public class TreeListOptionsView
	{
		public bool AutoCalcPreviewLineCount { get; set; }
		public bool EnableAppearanceEvenRow { get; set; }
		public bool EnableAppearanceOddRow { get; set; }
		public bool ShowButtons { get; set; }
		public DrawFocusRectStyle FocusRectStyle { get; set; }
		public bool ShowIndicator { get; set; }
		public bool ShowPreview { get; set; }
		public bool ShowRoot { get; set; }
		public bool ShowVertLines { get; set; }
	}

	/// <summary>Column options; FixedWidth keeps the column's width out of the fill.</summary>
	public class TreeListOptionsColumn
	{
		private readonly DataGridViewColumn m_column;

		internal TreeListOptionsColumn(DataGridViewColumn column) => m_column = column;

		public bool AllowEdit { get; set; }
		public bool AllowFocus { get; set; }
		public bool AllowMove { get; set; }
		public bool AllowMoveToCustomizationForm { get; set; }
		public bool AllowSize { get; set; }
		public bool AllowSort { get; set; }
		public bool FixedWidth
		{
			get => m_column.AutoSizeMode == DataGridViewAutoSizeColumnMode.None;
			set => m_column.AutoSizeMode = value ? DataGridViewAutoSizeColumnMode.None : DataGridViewAutoSizeColumnMode.NotSet;
		}
		public bool ReadOnly { get; set; }
		public bool ShowInCustomizationForm { get; set; }
	}

	/// <summary>Appearances (held only).</summary>
	public class TreeListAppearanceCollection
	{
		public Look Empty { get; } = new Look();
		public Look EvenRow { get; } = new Look();
		public Look FocusedCell { get; } = new Look();
		public Look FocusedRow { get; } = new Look();
		public Look FooterPanel { get; } = new Look();
		public Look GroupButton { get; } = new Look();
		public Look GroupFooter { get; } = new Look();
		public Look HideSelectionRow { get; } = new Look();
		public Look HorzLine { get; } = new Look();
		public Look OddRow { get; } = new Look();
		public Look Preview { get; } = new Look();
		public Look Row { get; } = new Look();
		public Look SelectedRow { get; } = new Look();
		public Look TreeLine { get; } = new Look();
		public Look VertLine { get; } = new Look();
	}

	/// <summary>A row; GetValue reads any field.</summary>
	public class TreeListNode
	{
		private readonly DataRow m_row;

		internal TreeListNode(DataRow row) => m_row = row;

		public object GetValue(string fieldName) => m_row[fieldName];
	}

	/// <summary>A shown field.</summary>
	public class TreeListColumn
	{
		private readonly TreeList m_owner;
		private SortOrder m_sortOrder;
		internal readonly DataGridViewColumn m_column;

		internal TreeListColumn(TreeList owner, DataGridViewColumn column) { m_owner = owner; m_column = column; OptionsColumn = new TreeListOptionsColumn(column); }

		public string FieldName => m_column.DataPropertyName;
		/// <summary>The header's text; the header repaints with it.</summary>
		public string Caption { get => m_column.HeaderText; set { m_column.HeaderText = value; m_owner.Invalidate(true); } }
		/// <summary>The width; columns share the list's width in proportion to theirs.</summary>
		public int Width { get => m_column.Width; set { m_column.FillWeight = value; m_column.Width = value; } }
		public FormatInfo Format { get; } = new FormatInfo();
		/// <summary>Sorts by this column only; None unsorts.</summary>
		public SortOrder SortOrder
		{
			get => m_sortOrder;
			set
			{
				if (value != SortOrder.None) m_owner.Columns.ForEach(c => c.m_sortOrder = SortOrder.None);
				m_sortOrder = value;
				m_owner.ApplySort();
			}
		}
		public RepositoryItem ColumnEdit { get; set; }
		public TreeListOptionsColumn OptionsColumn { get; }
	}

	/// <summary>Shown columns; this[fieldName] is null if none.</summary>
	public class TreeListColumnCollection : List<TreeListColumn>
	{
		public TreeListColumn this[string fieldName] => Find(c => c.FieldName == fieldName);
	}

	/// <summary>A DataTable's rows on a DataGridView.</summary>
	public class TreeList : Control, ISupportInitialize
	{
		private sealed class Grid : DataGridView
		{
			// Enter reaches KeyDown (.NET routes it here) and moves no row.
			protected override bool ProcessDialogKey(Keys keyData)
			{
				if ((keyData & Keys.KeyCode) != Keys.Enter) return base.ProcessDialogKey(keyData);
				OnKeyDown(new KeyEventArgs(keyData));
				return true;
			}

			protected override bool ProcessDataGridViewKey(KeyEventArgs e) => e.KeyCode == Keys.Enter || base.ProcessDataGridViewKey(e);
		}

		private static readonly Bitmap m_blank = new Bitmap(1, 1);
		private readonly Grid m_grid = new Grid
		{
			Dock = DockStyle.Fill, ReadOnly = true, SelectionMode = DataGridViewSelectionMode.FullRowSelect, RowHeadersVisible = false,
			AllowUserToAddRows = false, AllowUserToDeleteRows = false, AutoGenerateColumns = false,
			AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
		};
		private readonly ConditionalWeakTable<DataRow, TreeListNode> m_nodes = new ConditionalWeakTable<DataRow, TreeListNode>();
		private DataTable m_table;
		private CurrencyManager m_manager;
		private TreeListNode m_focusedNode;
		private TreeListNode m_lostNode;
		private IList<TreeListNode> m_selection = new List<TreeListNode>();
		private bool m_syncing;

		public TreeList()
		{
			m_grid.KeyDown += (s, e) => OnKeyDown(e);
			// While the grid follows a change of the list, its focus and selection moves are its own, not the user's.
			m_grid.SelectionChanged += (s, e) => { if (!m_syncing) SetSelection(); };
			m_grid.CurrentCellChanged += (s, e) => { if (!m_syncing) SetFocus(NodeOf(m_grid.CurrentRow), m_focusedNode); };
			// The grid's currency manager has just subscribed to the list's changes: ours come after, once the grid has followed them.
			m_grid.DataBindingComplete += (s, e) =>
			{
				m_manager = (CurrencyManager)m_grid.BindingContext[m_grid.DataSource];
				m_table.DefaultView.ListChanged -= OnListChanged;
				m_table.DefaultView.ListChanged += OnListChanged;
			};
			m_grid.CellPainting += (s, e) =>
			{
				if (e.RowIndex != -1 || e.ColumnIndex < 0 || CustomDrawColumnHeader == null) return;
				var args = new CustomDrawColumnHeaderEventArgs(Columns[e.ColumnIndex], e);
				CustomDrawColumnHeader(this, args);
				e.Handled = args.Handled;
			};
			m_grid.CellFormatting += (s, e) =>
			{
				if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
				var column = Columns[e.ColumnIndex];
				object value = e.Value;
				if (column.Format.FormatType == FormatType.DateTime && value is DateTime date) e.Value = date.ToString(column.Format.FormatString);
				// Mono's image cell fails on DBNull and draws null as an error.
				else if (value is DBNull && column.m_column is DataGridViewImageColumn) e.Value = m_blank;
				e.FormattingApplied = e.Value != value;
				if (NodeCellStyle == null) return;
				var args = new GetCustomNodeCellStyleEventArgs(NodeOf(m_grid.Rows[e.RowIndex]), column);
				NodeCellStyle(this, args);
				var look = args.Appearance;
				if (!look.BackColor.IsEmpty) e.CellStyle.BackColor = look.BackColor;
				if (!look.ForeColor.IsEmpty) e.CellStyle.ForeColor = look.ForeColor;
				if (look.Font != null) e.CellStyle.Font = look.Font;
			};
			Controls.Add(m_grid);
		}

		public void BeginInit() { }
		public void EndInit() => m_grid.MultiSelect = OptionsSelection.MultiSelect;

		protected override void OnContextMenuStripChanged(EventArgs e)
		{
			base.OnContextMenuStripChanged(e);
			m_grid.ContextMenuStrip = ContextMenuStrip;
		}

		#region Data
		public string KeyFieldName { get; set; }
		public string ParentFieldName { get; set; }
		public string ImageIndexFieldName { get; set; }

		/// <summary>A DataTable; all fields but key, parent, image index get columns.</summary>
		public object DataSource
		{
			get => m_table;
			set
			{
				if (m_table != null)
				{
					m_table.DefaultView.ListChanged -= OnListChanging;
					m_table.DefaultView.ListChanged -= OnListChanged;
				}
				m_table = value as DataTable;
				m_manager = null;
				m_grid.DataSource = null;
				m_grid.Columns.Clear();
				Columns.Clear();
				EndInit();
				if (m_table == null) return;
				foreach (DataColumn data in m_table.Columns)
				{
					if (new[] { KeyFieldName, ParentFieldName, ImageIndexFieldName }.Contains(data.ColumnName)) continue;
					var column = typeof(Image).IsAssignableFrom(data.DataType) ? new DataGridViewImageColumn() : (DataGridViewColumn)new DataGridViewTextBoxColumn();
					column.DataPropertyName = data.ColumnName;
					column.HeaderText = data.Caption;
					column.SortMode = DataGridViewColumnSortMode.Programmatic;
					m_grid.Columns.Add(column);
					Columns.Add(new TreeListColumn(this, column));
				}
				m_table.DefaultView.ListChanged += OnListChanging;
				m_grid.DataSource = m_table.DefaultView;
			}
		}

		public TreeListColumnCollection Columns { get; } = new TreeListColumnCollection();
		public int SortedColumnCount => Columns.Count(c => c.SortOrder != SortOrder.None);

		internal void ApplySort()
		{
			var sorted = Columns.Find(c => c.SortOrder != SortOrder.None);
			if (m_table != null) m_table.DefaultView.Sort = sorted == null ? "" : $"[{sorted.FieldName}]" + (sorted.SortOrder == SortOrder.Descending ? " DESC" : "");
			Columns.ForEach(c => c.m_column.HeaderCell.SortGlyphDirection = c.SortOrder);
		}

		private TreeListNode NodeOf(DataGridViewRow row) => row?.DataBoundItem is DataRowView view ? m_nodes.GetValue(view.Row, r => new TreeListNode(r)) : null;

		private DataGridViewRow RowOf(TreeListNode node) => node == null ? null : m_grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => NodeOf(r) == node);
		#endregion

		#region Focus and selection
		/// <summary>The focused row, or null.</summary>
		public TreeListNode FocusedNode => m_focusedNode;
		/// <summary>Selected rows, in display order.</summary>
		public IList<TreeListNode> Selection => m_selection;
		public event FocusedNodeChangedEventHandler FocusedNodeChanged;
		public event EventHandler SelectionChanged;

		/// <summary>Focuses and selects the top row.</summary>
		public void MoveFirst()
		{
			if (m_grid.Rows.Count == 0) return;
			TreeListNode node = NodeOf(m_grid.Rows[0]);
			ShowOnGrid(m_grid.Rows[0], new[] { node });
			SetFocus(node, m_focusedNode);
			SetSelection();
		}

		/// <summary>Heard before the grid's currency manager, which is bound after it.</summary>
		private void OnListChanging(object sender, ListChangedEventArgs e) => m_syncing = m_manager != null;

		/// <summary>
		/// After the grid has followed a change of the list, which keeps its rows by index: focus and selection
		/// go back to the rows they were on. When the focused row went, the focus settles once the change is
		/// done; rows arriving with none focused focus the top one, as in a tree list.
		/// </summary>
		private void OnListChanged(object sender, ListChangedEventArgs e)
		{
			m_syncing = false;
			if (m_focusedNode != null && RowOf(m_focusedNode) == null)
			{
				m_lostNode = m_focusedNode;
				m_focusedNode = null;
				if (IsHandleCreated) BeginInvoke(new Action(SettleFocus));
				else SettleFocus();
			}
			if (m_focusedNode == null && m_lostNode == null)
			{
				MoveFirst();
				return;
			}
			ShowOnGrid(RowOf(m_focusedNode), m_selection);
			SetSelection();
		}

		/// <summary>Focuses and selects the grid's current row, or the top one (none when no row is left), for the focused row that went.</summary>
		private void SettleFocus()
		{
			TreeListNode lost = m_lostNode;
			m_lostNode = null;
			if (m_focusedNode != null || IsDisposed) return;
			DataGridViewRow row = m_grid.CurrentRow?.Index >= 0 ? m_grid.CurrentRow : m_grid.Rows.Cast<DataGridViewRow>().FirstOrDefault();
			TreeListNode node = NodeOf(row);
			ShowOnGrid(row, new[] { node });
			SetFocus(node, lost);
			SetSelection();
		}

		/// <summary>Puts the grid's current row and selection on the given rows, its own events unheard.</summary>
		private void ShowOnGrid(DataGridViewRow focused, IList<TreeListNode> selection)
		{
			m_syncing = true;
			try
			{
				if (focused != null)
				{
					// The currency manager's position too: the grid moves to it on the list's next change.
					m_manager.Position = focused.Index;
					m_grid.CurrentCell = focused.Cells[0];
				}
				m_grid.ClearSelection();
				foreach (DataGridViewRow row in m_grid.Rows.Cast<DataGridViewRow>().Where(r => selection.Contains(NodeOf(r)))) row.Selected = true;
			}
			finally
			{
				m_syncing = false;
			}
		}

		private void SetFocus(TreeListNode node, TreeListNode old)
		{
			m_focusedNode = node;
			if (node != old) FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
		}

		/// <summary>Takes the grid's selected rows; raises SelectionChanged when they are other rows than before.</summary>
		private void SetSelection()
		{
			IList<TreeListNode> selection = m_grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(NodeOf).ToList();
			bool same = selection.Count == m_selection.Count && !selection.Except(m_selection).Any();
			m_selection = selection;
			if (!same) SelectionChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region Drawing
		public event CustomDrawColumnHeaderEventHandler CustomDrawColumnHeader;
		public event GetCustomNodeCellStyleEventHandler NodeCellStyle;
		#endregion

		#region Settings
		public BorderStyles BorderStyle { get; set; }
		public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();
		public TreeListOptionsNavigation OptionsNavigation { get; } = new TreeListOptionsNavigation();
		public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
		public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
		public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
		public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
		public ShowButtonModeEnum ShowButtonMode { get; set; }
		#endregion
	}
}
