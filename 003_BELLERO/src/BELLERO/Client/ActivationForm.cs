using System;
using System.Drawing;
using System.Windows.Forms;
using BELLERO.Client.Common;

namespace BELLERO.Client
{
	/// <summary>
	/// Shown at start-up while Configurator.config.activation is set for the BELLERO client type.
	/// The add-in stays disabled until the product is activated. No activation service is
	/// reachable from the add-in (the tray program offers none), so an activation code entered
	/// here is refused and the activation flag is left set.
	/// </summary>
	public class ActivationForm : Form
	{
		private Label infoLabel;
		private TextBox codeTextBox;
		private Button activateButton;
		private Button cancelButton;

		public ActivationForm()
		{
			InitializeComponent();
		}

		private void activateButton_Click(object sender, EventArgs e)
		{
			Logger.Info(Strings.ACTIVATION_KO);
			CustomMessageBox box = new CustomMessageBox(Strings.ACTIVATION_KO, Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap());
			box.ShowDialog();
			box.Dispose();
		}

		private void InitializeComponent()
		{
			this.infoLabel = new Label();
			this.codeTextBox = new TextBox();
			this.activateButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			this.infoLabel.Text = "Enter the activation code of your licence.";
			this.infoLabel.Location = new Point(12, 12);
			this.infoLabel.AutoSize = true;
			this.codeTextBox.Location = new Point(12, 36);
			this.codeTextBox.Size = new Size(360, 20);
			this.activateButton.Text = Strings.OK;
			this.activateButton.Location = new Point(216, 70);
			this.activateButton.Click += new EventHandler(this.activateButton_Click);
			this.cancelButton.Text = Strings.CANCEL;
			this.cancelButton.Location = new Point(297, 70);
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] { this.infoLabel, this.codeTextBox, this.activateButton, this.cancelButton });
			this.AcceptButton = this.activateButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(384, 106);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = MenuStrings.SPREADSHEETSPACE;
			this.Name = "ActivationForm";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
