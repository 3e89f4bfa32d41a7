using System;
using System.Drawing;
using System.Windows.Forms;

namespace BELLERO.Client
{
	/// <summary>
	/// Message box of the add-in: icon, text, optional details and the buttons of a
	/// MessageBoxButtons value, plus an optional extra button. Callers read the answer from
	/// dialog after ShowDialog. The extra button answers DialogResult.No. With autoclose the box
	/// closes by itself after AutoCloseSeconds, answering like its first button.
	/// </summary>
	public class CustomMessageBox : Form
	{
		public const int AutoCloseSeconds = 5;

		public DialogResult dialog = DialogResult.None;

		private PictureBox iconBox;
		private Label textLabel;
		private TextBox detailsTextBox;
		private FlowLayoutPanel buttonPanel;
		private Timer autoCloseTimer;

		public CustomMessageBox(string text, string title, MessageBoxButtons buttons, Bitmap icon, bool autoclose = false, string details = null, string extraButtonText = null)
		{
			InitializeComponent(details != null);
			this.Text = title;
			this.textLabel.Text = text;
			this.iconBox.Image = icon;
			if (details != null)
			{
				this.detailsTextBox.Text = details;
			}
			DialogResult first = AddButtons(buttons);
			if (extraButtonText != null)
			{
				AddButton(extraButtonText, DialogResult.No);
			}
			if (autoclose)
			{
				this.autoCloseTimer = new Timer();
				this.autoCloseTimer.Interval = AutoCloseSeconds * 1000;
				this.autoCloseTimer.Tick += delegate (object sender, EventArgs e)
				{
					this.autoCloseTimer.Stop();
					Answer(first);
				};
				this.Shown += delegate (object sender, EventArgs e) { this.autoCloseTimer.Start(); };
			}
		}

		/// <summary>
		/// Buttons are added right to left in the order MessageBox uses, so the first one added
		/// is the rightmost. Returns the result of the first button of the set.
		/// </summary>
		private DialogResult AddButtons(MessageBoxButtons buttons)
		{
			switch (buttons)
			{
				case MessageBoxButtons.YesNo:
					AddButton("No", DialogResult.No);
					AddButton("Yes", DialogResult.Yes);
					return DialogResult.Yes;
				case MessageBoxButtons.YesNoCancel:
					AddButton("Cancel", DialogResult.Cancel);
					AddButton("No", DialogResult.No);
					AddButton("Yes", DialogResult.Yes);
					return DialogResult.Yes;
				default:
					AddButton("OK", DialogResult.OK);
					return DialogResult.OK;
			}
		}

		private void AddButton(string caption, DialogResult result)
		{
			Button b = new Button();
			b.Text = caption;
			b.AutoSize = true;
			b.Click += delegate (object sender, EventArgs e) { Answer(result); };
			this.buttonPanel.Controls.Add(b);
			if (result == DialogResult.Cancel)
			{
				this.CancelButton = b;
			}
		}

		private void Answer(DialogResult result)
		{
			this.dialog = result;
			this.DialogResult = result;
			this.Close();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Closing with the window button counts as Cancel, as for MessageBox.
			if (this.dialog == DialogResult.None)
			{
				this.dialog = DialogResult.Cancel;
			}
			if (this.autoCloseTimer != null)
			{
				this.autoCloseTimer.Stop();
			}
			base.OnFormClosing(e);
		}

		private void InitializeComponent(bool withDetails)
		{
			this.iconBox = new PictureBox();
			this.textLabel = new Label();
			this.buttonPanel = new FlowLayoutPanel();
			this.SuspendLayout();
			this.iconBox.Location = new Point(12, 12);
			this.iconBox.Size = new Size(32, 32);
			this.iconBox.SizeMode = PictureBoxSizeMode.Zoom;
			this.textLabel.Location = new Point(56, 12);
			this.textLabel.MaximumSize = new Size(360, 0);
			this.textLabel.AutoSize = true;
			this.buttonPanel.FlowDirection = FlowDirection.RightToLeft;
			this.buttonPanel.Dock = DockStyle.Bottom;
			this.buttonPanel.Height = 40;
			this.buttonPanel.Padding = new Padding(6);
			this.Controls.Add(this.iconBox);
			this.Controls.Add(this.textLabel);
			if (withDetails)
			{
				this.detailsTextBox = new TextBox();
				this.detailsTextBox.Multiline = true;
				this.detailsTextBox.ReadOnly = true;
				this.detailsTextBox.ScrollBars = ScrollBars.Vertical;
				this.detailsTextBox.Location = new Point(56, 80);
				this.detailsTextBox.Size = new Size(360, 80);
				this.Controls.Add(this.detailsTextBox);
			}
			this.Controls.Add(this.buttonPanel);
			this.ClientSize = new Size(430, withDetails ? 210 : 130);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Name = "CustomMessageBox";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
