/*
 * Builds a read-only text snapshot of the add-in's state and shows it in a monospace box. The
 * constructor fills the box once from DescribeState, so the text does not refresh while the form
 * stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BELLERO.Client.Common;

namespace BELLERO.Client
{
	/// <summary>
	/// Support view opened from the import list (Ctrl+Shift+Alt+T, EXCEL client type only): the
	/// configuration in use, the connection flags and the shared objects the add-in tracks.
	/// </summary>
	public class DebugForm : Form
	{
		private TextBox stateTextBox;

		public DebugForm()
		{
			InitializeComponent();
			this.stateTextBox.Text = DescribeState();
		}

		public static string DescribeState()
		{
			string nl = Environment.NewLine;
			string text = "config: " + Configurator.config + nl +
				"authenticated: " + Configurator.isAuthenticated() + nl +
				"notify: " + Addin.notify_status + "  login: " + Addin.login_status + "  sbc: " + Addin.sbc_status + nl +
				"objects:" + nl;
			// Enumerates under BELLEROObjListLocker, as PageRenderExt does for its lookup. Each
			// object gives one indented line of local id, type, id@view_server and sequence
			// number.
			lock (BELLEROObj.BELLEROObjListLocker)
			{
				foreach (BELLEROObj obj in BELLEROObj.GetObjListInternal())
				{
					text += "  " + obj.localId + " " + obj.type + " " + obj.id + "@" + obj.view_server + " seq " + obj.sequenceNumber + nl;
				}
			}
			return text;
		}

		private void InitializeComponent()
		{
			this.stateTextBox = new TextBox();
			this.SuspendLayout();
			this.stateTextBox.Multiline = true;
			this.stateTextBox.ReadOnly = true;
			this.stateTextBox.ScrollBars = ScrollBars.Both;
			this.stateTextBox.WordWrap = false;
			this.stateTextBox.Dock = DockStyle.Fill;
			this.stateTextBox.Font = new Font(FontFamily.GenericMonospace, 9);
			this.Controls.Add(this.stateTextBox);
			this.ClientSize = new Size(640, 400);
			this.Text = "Debug";
			this.Name = "DebugForm";
			this.ResumeLayout(false);
		}
	}
}
