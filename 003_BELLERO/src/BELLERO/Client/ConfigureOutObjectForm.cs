using System;
using System.Drawing;
using System.Windows.Forms;
using BELLERO.Client.Common;

namespace BELLERO.Client
{
	/// <summary>
	/// Asks who receives a new shared object and how it is described: recipients as
	/// ';'-separated e-mail addresses (typed, or picked in the address book, which appends to
	/// recipient), a description and whether it updates automatically. OK closes only when both
	/// texts are filled in.
	/// </summary>
	public class ConfigureOutObjectForm : Form
	{
		public TextBox recipient;
		public TextBox description;
		public CheckBox automatic;
		private Button addressBookButton;
		private Button okButton;
		private Button cancelButton;
		private ErrorProvider errorProvider;
		private readonly ObjType type;

		public ConfigureOutObjectForm(ObjType type)
		{
			this.type = type;
			InitializeComponent();
			// Forms are answered once per recipient and do not update automatically.
			this.automatic.Visible = type != ObjType.Form;
		}

		private void addressBookButton_Click(object sender, EventArgs e)
		{
			ProgressBarHandler.DisplayProgressBar(Strings.PROGRESSBAR_WAIT, Strings.PROGRESSBAR_ADDRESSBOOK);
			AddressBookForm book;
			try
			{
				book = new AddressBookForm(this);
			}
			catch (Exception ex)
			{
				// As RibbonCommands.ShowList does: the address book's reply could not be read, so
				// the error is shown and this dialog stays open.
				Logger.Error("AddressBookForm", ex);
				Error.HandleException(ex, this);
				return;
			}
			finally
			{
				ProgressBarHandler.CloseProgressBar();
			}
			book.ShowDialog();
			book.Dispose();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			this.errorProvider.Clear();
			bool valid = true;
			if (this.recipient.Text.Trim().Length == 0)
			{
				this.errorProvider.SetError(this.recipient, type == ObjType.Form ? Strings.VALIDATION_RECIPIENT_FORM : Strings.VALIDATION_RECIPIENT);
				valid = false;
			}
			if (this.description.Text.Trim().Length == 0)
			{
				this.errorProvider.SetError(this.description, Strings.VALIDATION_DESCRIPTION);
				valid = false;
			}
			if (valid)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void InitializeComponent()
		{
			this.recipient = new TextBox();
			this.description = new TextBox();
			this.automatic = new CheckBox();
			this.addressBookButton = new Button();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.errorProvider = new ErrorProvider();
			this.SuspendLayout();
			Label recipientLabel = new Label();
			recipientLabel.Text = Strings.RECIPIENTS;
			recipientLabel.Location = new Point(12, 15);
			recipientLabel.AutoSize = true;
			this.recipient.Location = new Point(110, 12);
			this.recipient.Size = new Size(250, 20);
			this.addressBookButton.Text = "...";
			this.addressBookButton.Location = new Point(366, 10);
			this.addressBookButton.Size = new Size(30, 23);
			this.addressBookButton.Click += new EventHandler(this.addressBookButton_Click);
			Label descriptionLabel = new Label();
			descriptionLabel.Text = Strings.DESCRIPTION;
			descriptionLabel.Location = new Point(12, 45);
			descriptionLabel.AutoSize = true;
			this.description.Location = new Point(110, 42);
			this.description.Size = new Size(250, 20);
			this.automatic.Text = "Update automatically";
			this.automatic.Location = new Point(110, 72);
			this.automatic.AutoSize = true;
			this.okButton.Text = Strings.OK;
			this.okButton.Location = new Point(204, 104);
			this.okButton.Click += new EventHandler(this.okButton_Click);
			this.cancelButton.Text = Strings.CANCEL;
			this.cancelButton.Location = new Point(285, 104);
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] { recipientLabel, this.recipient, this.addressBookButton, descriptionLabel, this.description, this.automatic, this.okButton, this.cancelButton });
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(408, 140);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = MenuStrings.SPREADSHEETSPACE;
			this.Name = "ConfigureOutObjectForm";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
