/*
 * A fixed-size dialog with a label, two check boxes and an OK button. Clicking OK copies the
 * tutorial box into shouldOpenTutorial, saves the opt-out when it is checked, and closes the
 * dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BELLERO.Client.Common;

namespace BELLERO.Client
{
	/// <summary>
	/// Shown once per session on the first workbook. OK answers whether the user wants the
	/// tutorial (shouldOpenTutorial); "do not show again" is saved in the configuration.
	/// </summary>
	public class WelcomeForm : Form
	{
		/// <summary>
		/// Public and given no text here; it grows with its text up to 380 pixels wide.
		/// </summary>
		public Label welcomeLabel;
		public bool shouldOpenTutorial = false;
		private CheckBox tutorialCheckBox;
		private CheckBox notAskAgainCheckBox;
		private Button okButton;

		public WelcomeForm()
		{
			InitializeComponent();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			this.shouldOpenTutorial = this.tutorialCheckBox.Checked;
			// Only a checked box writes to the configuration.
			if (this.notAskAgainCheckBox.Checked)
			{
				Configurator.config.SetNotAskAgain(Config.TypeNotAskAgain.Welcome, true);
				Configurator.Save(Configurator.config);
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void InitializeComponent()
		{
			this.welcomeLabel = new Label();
			this.tutorialCheckBox = new CheckBox();
			this.notAskAgainCheckBox = new CheckBox();
			this.okButton = new Button();
			this.SuspendLayout();
			this.welcomeLabel.Location = new Point(12, 12);
			this.welcomeLabel.MaximumSize = new Size(380, 0);
			this.welcomeLabel.AutoSize = true;
			this.tutorialCheckBox.Text = MenuStrings.RIBBON_TUTORIAL_SUPERTIP;
			this.tutorialCheckBox.Location = new Point(12, 100);
			this.tutorialCheckBox.AutoSize = true;
			this.notAskAgainCheckBox.Text = "Do not show this again";
			this.notAskAgainCheckBox.Location = new Point(12, 126);
			this.notAskAgainCheckBox.AutoSize = true;
			this.okButton.Text = Strings.OK;
			this.okButton.Location = new Point(317, 158);
			this.okButton.Click += new EventHandler(this.okButton_Click);
			this.Controls.AddRange(new Control[] { this.welcomeLabel, this.tutorialCheckBox, this.notAskAgainCheckBox, this.okButton });
			this.AcceptButton = this.okButton;
			this.ClientSize = new Size(404, 194);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = MenuStrings.SPREADSHEETSPACE;
			this.Name = "WelcomeForm";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
