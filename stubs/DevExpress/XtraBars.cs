// Stand-in for the DevExpress WinForms controls (not served by any registry): written on plain WinForms from the calls this project makes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	/// <summary>Item visibility.</summary>
	public enum BarItemVisibility { Always, Never }
	/// <summary>Kind of button.</summary>
	public enum BarButtonStyle { Default, Check }
	/// <summary>Link look (ignored).</summary>
	public enum BarItemPaintStyle { Standard, CaptionGlyph }
	/// <summary>Link settings (ignored).</summary>
	public enum BarLinkUserDefines { None, PaintStyle }
	/// <summary>Edge of a bar.</summary>
	public enum BarDockStyle { None, Left, Top, Right, Bottom }

	/// <summary>Handles an item event.</summary>
	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	/// <summary>Names the item.</summary>
	public class ItemClickEventArgs : EventArgs
	{
		internal ItemClickEventArgs(BarItem item) => Item = item;
		public BarItem Item { get; }
	}

	/// <summary>A command shown as ToolStrip links; changes update them all.</summary>
	public class BarItem : Component
	{
		private readonly List<ToolStripItem> m_links = new List<ToolStripItem>();
		private string m_caption, m_hint;
		private int m_imageIndex = -1;
		private BarItemVisibility m_visibility;

		public string Caption { get => m_caption; set { m_caption = value; UpdateLinks(); } }
		public string Hint { get => m_hint; set { m_hint = value; UpdateLinks(); } }
		public int Id { get; set; }
		public string Name { get; set; }
		/// <summary>Index in Manager.Images, -1 for none.</summary>
		public int ImageIndex { get => m_imageIndex; set { m_imageIndex = value; UpdateLinks(); } }
		public BarItemVisibility Visibility { get => m_visibility; set { m_visibility = value; UpdateLinks(); } }
		public BarManager Manager { get; internal set; }
		public event ItemClickEventHandler ItemClick;

		/// <summary>Does what a link click does.</summary>
		public virtual void PerformClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this));

		internal ToolStripItem CreateLink(bool inMenu)
		{
			var link = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			link.Click += (s, e) => PerformClick();
			m_links.Add(link);
			UpdateLink(link);
			return link;
		}

		internal void UpdateLinks() => m_links.ForEach(UpdateLink);

		internal virtual void UpdateLink(ToolStripItem link)
		{
			var images = Manager?.Images;
			link.Text = m_caption;
			link.ToolTipText = m_hint;
			link.Image = m_imageIndex >= 0 && m_imageIndex < (images?.Images.Count ?? 0) ? images.Images[m_imageIndex] : null;
			link.Available = m_visibility != BarItemVisibility.Never;
		}
	}

	/// <summary>A button; a click on a Check one toggles Down first.</summary>
	public class BarButtonItem : BarItem
	{
		private bool m_down;

		public BarButtonStyle ButtonStyle { get; set; }
		/// <summary>Pressed; shown as links' Checked.</summary>
		public bool Down
		{
			get => m_down;
			set
			{
				if (m_down == value) return;
				m_down = value;
				UpdateLinks();
				DownChanged?.Invoke(this, new ItemClickEventArgs(this));
			}
		}
		public event ItemClickEventHandler DownChanged;

		public override void PerformClick()
		{
			if (ButtonStyle == BarButtonStyle.Check) Down = !m_down;
			base.PerformClick();
		}

		internal override void UpdateLink(ToolStripItem link)
		{
			base.UpdateLink(link);
			if (link is ToolStripButton button) button.Checked = m_down;
			else ((ToolStripMenuItem)link).Checked = m_down;
		}
	}

	/// <summary>A link: item, and beginGroup (separator before).</summary>
	public class LinkPersistInfo
	{
		internal readonly BarItem m_item;
		internal readonly bool m_beginGroup;

		public LinkPersistInfo(BarItem item) : this(item, false) { }
		public LinkPersistInfo(BarItem item, bool beginGroup) { m_item = item; m_beginGroup = beginGroup; }
		public LinkPersistInfo(BarLinkUserDefines userDefines, BarItem item, BarItemPaintStyle paintStyle) : this(item, false) { }
		public LinkPersistInfo(BarLinkUserDefines userDefines, BarItem item, string keyTip, bool beginGroup, bool visible, bool mostRecentlyUsed, int width, string caption, BarItemPaintStyle paintStyle) : this(item, beginGroup) { }
	}

	/// <summary>Links of a bar or menu; AddRange puts them on its strip.</summary>
	public class LinksInfo
	{
		private readonly ToolStrip m_strip;

		internal LinksInfo(ToolStrip strip) => m_strip = strip;

		public void AddRange(LinkPersistInfo[] links)
		{
			foreach (LinkPersistInfo info in links)
			{
				var link = info.m_item.CreateLink(m_strip is ToolStripDropDown);
				if (info.m_beginGroup && m_strip.Items.Count > 0)
				{
					var separator = new ToolStripSeparator { Available = link.Available };
					link.AvailableChanged += (s, e) => separator.Available = link.Available;
					m_strip.Items.Add(separator);
				}
				m_strip.Items.Add(link);
			}
		}
	}

	/// <summary>Bar options (held only).</summary>
	public class BarOptions
	{
		public bool DisableClose { get; set; }
		public bool DisableCustomization { get; set; }
		public bool RotateWhenVertical { get; set; }
		public bool UseWholeRow { get; set; }
	}

	/// <summary>A toolbar on a ToolStrip.</summary>
	public class Bar
	{
		internal readonly ToolStrip m_strip = new ToolStrip();

		public Bar() => LinksPersistInfo = new LinksInfo(m_strip);
		public string BarName { get; set; }
		public int DockCol { get; set; }
		public int DockRow { get; set; }
		/// <summary>Where EndInit docks the bar.</summary>
		public BarDockStyle DockStyle { get; set; }
		public LinksInfo LinksPersistInfo { get; }
		public BarOptions OptionsBar { get; } = new BarOptions();
		public string Text { get; set; }
	}

	/// <summary>A context menu on a ContextMenuStrip.</summary>
	public class PopupMenu : Component, ISupportInitialize
	{
		internal readonly ContextMenuStrip m_strip = new ContextMenuStrip();

		public PopupMenu(IContainer container) { container?.Add(this); LinksPersistInfo = new LinksInfo(m_strip); }
		public LinksInfo LinksPersistInfo { get; }
		public BarManager Manager { get; set; }
		public string Name { get; set; }
		public void BeginInit() { }
		public void EndInit() { }
	}

	/// <summary>Holds a bar's strip; sized to it, 0 if empty.</summary>
	public class BarDockControl : Control
	{
		// Refit on each layout: Mono's X11 windows are at least 1 pixel.
		protected override void OnLayout(LayoutEventArgs e)
		{
			Control strip = Controls.Count > 0 ? Controls[0] : null;
			if (strip != null) strip.Dock = Dock;
			base.OnLayout(e);
			if (Dock == DockStyle.Left || Dock == DockStyle.Right) Width = strip?.Width ?? 0;
			else Height = strip?.Height ?? 0;
		}
	}

	/// <summary>Dock controls, docked Top, Bottom, Left, Right as added.</summary>
	public class BarDockControls : List<BarDockControl>
	{
		public new void Add(BarDockControl control)
		{
			control.Dock = (DockStyle)(Count % 4 + 1);
			base.Add(control);
		}
	}

	/// <summary>Items of a manager; AddRange sets their Manager.</summary>
	public class BarItems : List<BarItem>
	{
		private readonly BarManager m_manager;

		internal BarItems(BarManager manager) => m_manager = manager;

		public void AddRange(BarItem[] items)
		{
			foreach (BarItem item in items) { item.Manager = m_manager; item.UpdateLinks(); }
			base.AddRange(items);
		}
	}

	/// <summary>Owns the bars and items of a form.</summary>
	public class BarManager : Component, ISupportInitialize
	{
		private ImageList m_images;

		public BarManager() => Items = new BarItems(this);
		public BarManager(IContainer container) : this() => container?.Add(this);
		public List<Bar> Bars { get; } = new List<Bar>();
		public BarDockControls DockControls { get; } = new BarDockControls();
		public Control Form { get; set; }
		public BarItems Items { get; }
		public int MaxItemId { get; set; }
		public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();
		/// <summary>Item images; setting refreshes links.</summary>
		public ImageList Images { get => m_images; set { m_images = value; Items.ForEach(item => item.UpdateLinks()); } }

		public void BeginUpdate() => Bars.ForEach(bar => bar.m_strip.SuspendLayout());
		public void EndUpdate() => Bars.ForEach(bar => bar.m_strip.ResumeLayout());
		/// <summary>Gives the control the menu.</summary>
		public void SetPopupContextMenu(Control control, PopupMenu menu) => control.ContextMenuStrip = menu?.m_strip;
		public void BeginInit() { }

		/// <summary>Docks each bar's strip.</summary>
		public void EndInit()
		{
			foreach (Bar bar in Bars)
				DockControls.Find(d => d.Dock.ToString() == bar.DockStyle.ToString())?.Controls.Add(bar.m_strip);
		}
	}
}
