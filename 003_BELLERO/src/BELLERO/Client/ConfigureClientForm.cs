/*
 * Fills a sign-in dialog from Configurator.config, sends its values to the tray program as a LOGIN
 * request and reacts to the one-line reply. The constructor copies the stored settings into the
 * fields, and GetClientLogin reads them back into a ClientLogin. okButton_Click checks the
 * required fields, sends the request, then either shows why it failed or reloads the configuration
 * and features. AddRow stacks each labelled field 30 pixels below the previous one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BELLERO.Client.Common;
using Newtonsoft.Json;
using SheetExport;

namespace BELLERO.Client
{
	/// <summary>
	/// Sign-in and settings dialog: server address, proxy, user, password and language. OK sends
	/// the values as a ClientLogin to the tray program, which checks them with the server and
	/// saves the configuration; the add-in then reloads it. The dialog stays open when the
	/// server refuses them.
	/// </summary>
	public class ConfigureClientForm : Form
	{
		private TextBox serverTextBox;
		private TextBox userTextBox;
		private TextBox passwordTextBox;
		private CheckBox proxyCheckBox;
		private TextBox proxyTextBox;
		private NumericUpDown portUpDown;
		private ComboBox cultureComboBox;
		private Button okButton;
		private Button cancelButton;

		public ConfigureClientForm()
		{
			InitializeComponent();
			Config config = Configurator.config;
			this.serverTextBox.Text = config.baseURI == null ? "" : config.baseURI.ToString();
			this.userTextBox.Text = config.user_name ?? "";
			this.proxyCheckBox.Checked = config.useProxy;
			this.proxyTextBox.Text = config.proxy ?? "";
			// Clamped because NumericUpDown throws when Value falls outside Minimum (0) and
			// Maximum (65535, set in InitializeComponent); a stored 70000 becomes 65535, a stored
			// -1 becomes 0.
			this.portUpDown.Value = Math.Max(0, Math.Min(65535, config.port));
			foreach (Culture c in Configurator.cultures)
			{
				this.cultureComboBox.Items.Add(c);
				// Cultures are matched by name, not by instance, because config.culture need not
				// be one of the listed objects.
				if (config.culture != null && c.GetName() == config.culture.GetName())
				{
					this.cultureComboBox.SelectedItem = c;
				}
			}
			// With no match the first culture is picked, so GetClientLogin sends a culture
			// whenever the list has any.
			if (this.cultureComboBox.SelectedItem == null && this.cultureComboBox.Items.Count > 0)
			{
				this.cultureComboBox.SelectedIndex = 0;
			}
			// CheckedChanged does not fire when Checked stays false, so the unchecked state is
			// applied here.
			this.proxyTextBox.Enabled = this.portUpDown.Enabled = this.proxyCheckBox.Checked;
		}

		/// <summary>
		/// The values as the tray program's login expects them.
		/// </summary>
		public ClientLogin GetClientLogin()
		{
			string server = this.serverTextBox.Text.Trim();
			return new ClientLogin(server, "", 0, server.StartsWith("https://", StringComparison.OrdinalIgnoreCase), false,
				this.proxyCheckBox.Checked, "", false, this.userTextBox.Text.Trim(), this.passwordTextBox.Text,
				this.proxyTextBox.Text.Trim(), this.portUpDown.Value, null, null, (Culture)this.cultureComboBox.SelectedItem, false);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			if (this.serverTextBox.Text.Trim().Length == 0)
			{
				Show(Strings.VALIDATION_SERVER_URL);
				return;
			}
			if (this.userTextBox.Text.Trim().Length == 0)
			{
				Show(Strings.VALIDATION_MISSING_EMAIL);
				return;
			}
			if (this.passwordTextBox.Text.Length == 0)
			{
				Show(Strings.VALIDATION_MISSING_PASSWORD);
				return;
			}
			try
			{
				ProgressBarHandler.DisplayProgressBar(Strings.PROGRESSBAR_WAIT, Strings.PROGRESSBAR_LOGIN);
				string response;
				try
				{
					response = PipeBridge.SendRequest(BELLEROGetType.LOGIN, JsonConvert.SerializeObject(GetClientLogin()));
				}
				finally
				{
					// Runs even when SendRequest throws; the exception then reaches the outer
					// catch.
					ProgressBarHandler.CloseProgressBar();
				}
				// PipeBridge returns an empty line after a pipe failure.
				if (response == null || response.Length == 0)
				{
					Show(Strings.NETWORK_LOGIN_ERROR);
					return;
				}
				// Same prefix that API.Send checks, but the refusal is shown rather than thrown.
				if (response.StartsWith("{\"" + nameof(Error.ErrorMessage.BELLERO_ERROR) + "\""))
				{
					Show(Error.GetMessageException(response).BELLERO_ERROR);
					return;
				}
				// The tray program saved the new configuration; the add-in takes it over.
				Configurator.config = Configurator.Load();
				API.GetGlobalFeatures();
				if (Configurator.isAuthenticated())
				{
					API.GetUserFeatures();
				}
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
			catch (Exception ex)
			{
				Logger.Error(Strings.ERROR_DURING_CONFIGURATION, ex);
				Show(Strings.ERROR_DURING_CONFIGURATION + ex.Message);
			}
		}

		private void Show(string text)
		{
			CustomMessageBox box = new CustomMessageBox(text, Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap());
			box.ShowDialog();
			box.Dispose();
		}

		private void InitializeComponent()
		{
			this.serverTextBox = new TextBox();
			this.userTextBox = new TextBox();
			this.passwordTextBox = new TextBox();
			this.proxyCheckBox = new CheckBox();
			this.proxyTextBox = new TextBox();
			this.portUpDown = new NumericUpDown();
			this.cultureComboBox = new ComboBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			int y = 12;
			AddRow("Server", this.serverTextBox, ref y);
			AddRow("User", this.userTextBox, ref y);
			this.passwordTextBox.UseSystemPasswordChar = true;
			AddRow("Password", this.passwordTextBox, ref y);
			this.proxyCheckBox.Text = "Proxy";
			this.proxyCheckBox.Location = new Point(12, y);
			this.proxyCheckBox.AutoSize = true;
			this.proxyCheckBox.CheckedChanged += delegate { this.proxyTextBox.Enabled = this.portUpDown.Enabled = this.proxyCheckBox.Checked; };
			this.Controls.Add(this.proxyCheckBox);
			this.proxyTextBox.Location = new Point(120, y);
			this.proxyTextBox.Size = new Size(190, 20);
			this.Controls.Add(this.proxyTextBox);
			this.portUpDown.Maximum = 65535;
			this.portUpDown.Location = new Point(316, y);
			this.portUpDown.Size = new Size(64, 20);
			this.Controls.Add(this.portUpDown);
			y += 30;
			this.cultureComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			AddRow("Language", this.cultureComboBox, ref y);
			this.okButton.Text = Strings.OK;
			this.okButton.Location = new Point(224, y + 8);
			this.okButton.Click += new EventHandler(this.okButton_Click);
			this.cancelButton.Text = Strings.CANCEL;
			this.cancelButton.Location = new Point(305, y + 8);
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(392, y + 44);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = MenuStrings.RIBBON_PREFERENCES_LABEL;
			this.Name = "ConfigureClientForm";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void AddRow(string caption, Control field, ref int y)
		{
			Label label = new Label();
			label.Text = caption;
			label.Location = new Point(12, y + 3);
			label.AutoSize = true;
			field.Location = new Point(120, y);
			field.Size = new Size(260, 20);
			this.Controls.Add(label);
			this.Controls.Add(field);
			// Rows land at y = 12, 42, 72; the proxy row is at 102 and the language row at 132,
			// which puts the buttons at 170 and the client height at 206.
			y += 30;
		}
	}
}
