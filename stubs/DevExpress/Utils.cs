// Stand-in for the DevExpress WinForms controls (not served by any registry): written on plain WinForms from the calls this project makes.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.Utils
{
	/// <summary>Kind of value format.</summary>
	public enum FormatType { None, DateTime }

	/// <summary>Format of a column.</summary>
	public class FormatInfo
	{
		public FormatType FormatType { get; set; }
		public string FormatString { get; set; }
	}

	/// <summary>Which appearance values apply.</summary>
	public class AppearanceOptions
	{
		public bool UseBackColor { get; set; }
		public bool UseBorderColor { get; set; }
		public bool UseForeColor { get; set; }
	}

	/// <summary>Colors and font (held only).</summary>
	public class AppearanceObject
	{
		public Color BackColor { get; set; }
		public Color BorderColor { get; set; }
		public Color ForeColor { get; set; }
		public Font Font { get; set; }
		public AppearanceOptions Options { get; } = new AppearanceOptions();
	}
}

namespace DevExpress.Utils.Drawing
{
	/// <summary>A header cell being painted.</summary>
	public class ObjectInfoArgs
	{
		internal ObjectInfoArgs(DataGridViewCellPaintingEventArgs args) => Args = args;
		internal DataGridViewCellPaintingEventArgs Args { get; }
	}

	/// <summary>Paints header cells.</summary>
	public class ObjectPainter
	{
		/// <summary>Draws the cell's background and border, no text.</summary>
		public void DrawObject(ObjectInfoArgs e) => e.Args.Paint(e.Args.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border);
	}
}

namespace DevExpress.XtraEditors.Controls
{
	/// <summary>Editor border.</summary>
	public enum BorderStyles { Default, NoBorder }

	/// <summary>Picture fit.</summary>
	public enum PictureSizeMode { Clip }
}

namespace DevExpress.XtraEditors.Repository
{
	/// <summary>Cell editor settings.</summary>
	public class RepositoryItem : Component, ISupportInitialize
	{
		public string Name { get; set; }
		public void BeginInit() { }
		public void EndInit() { }
	}

	/// <summary>Progress bar editor.</summary>
	public class RepositoryItemProgressBar : RepositoryItem { }

	/// <summary>Picture editor.</summary>
	public class RepositoryItemPictureEdit : RepositoryItem
	{
		public BorderStyles BorderStyle { get; set; }
		public PictureSizeMode SizeMode { get; set; }
	}
}
