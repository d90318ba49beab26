using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELDEBEX.Library.FormLibrary
{
	/// <summary>
	/// The client's message boxes.
	/// </summary>
	public static class PELDEBEXMessageBox
	{
		public static DialogResult Show(string text)
		{
			return MessageBox.Show(text);
		}

		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(text, caption, buttons, icon);
		}

		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(owner, text, caption, buttons, icon);
		}
	}

	/// <summary>
	/// A small form that shows the steps of a long task.
	/// </summary>
	public class FrmProgress : Form
	{
		private readonly Label m_label = new Label { Dock = DockStyle.Top, Height = 30, TextAlign = ContentAlignment.MiddleLeft };

		private readonly ProgressBar m_bar = new ProgressBar { Dock = DockStyle.Top, Style = ProgressBarStyle.Continuous, Maximum = 20 };

		public FrmProgress()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ControlBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(320, 60);
			Controls.Add(m_bar);
			Controls.Add(m_label);
		}

		/// <summary>
		/// Shows the step's text and moves the bar on.
		/// </summary>
		public void Step(string text)
		{
			m_label.Text = text;
			m_bar.Value = (m_bar.Value + 1) % (m_bar.Maximum + 1);
			Update();
		}

		/// <summary>
		/// Runs a task, with a progress form owned by owner shown while it runs when showProgress is set.
		/// </summary>
		public static void Run(bool showProgress, IWin32Window owner, Action<FrmProgress> task)
		{
			FrmProgress form = showProgress ? new FrmProgress() : null;
			try
			{
				form?.Show(owner);
				task(form);
			}
			finally
			{
				form?.Close();
			}
		}
	}
}
