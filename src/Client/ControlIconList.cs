using System.Drawing;
using System.Windows.Forms;

namespace PELDEBEX.Client.Icon
{
	/// <summary>
	/// The icons of the client's controls by index. Each icon is a placeholder: a plain square of
	/// its own colour.
	/// </summary>
	public static class ControlIconList
	{
		public const int Calendar = 0;
		public const int MeetingList = 1;
		public const int AppointmentList = 2;
		public const int MeetingComment = 3;
		public const int CalendarComment = 4;
		public const int Known = 5;
		public const int Unknown = 6;
		public const int Remove = 7;
		public const int FindEntity = 8;
		public const int Copy = 9;
		public const int Open = 10;
		public const int Comment = 11;

		public static ImageList ImageList { get; } = CreateImageList();

		private static ImageList CreateImageList()
		{
			ImageList list = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
			for (int i = Calendar; i <= Comment; i++)
			{
				Bitmap icon = new Bitmap(16, 16);
				using (Graphics g = Graphics.FromImage(icon))
				{
					g.Clear(Color.FromArgb(40 + i * 70 % 200, 40 + i * 130 % 200, 40 + i * 190 % 200));
				}
				list.Images.Add(icon);
			}
			return list;
		}
	}
}
