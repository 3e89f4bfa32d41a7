using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using BELLERO.Client.Common;

namespace BELLERO.Client
{
    public partial class CompareViewVersionsForm : Form
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currentBELLEROObject">The current object accessible from Addin, used to generate the UI</param>
        /// <param name="initialVersion">The <see cref="Common.VersionInfo"/> object to be preselected as current version. The version combobox
        /// will remain enabled since the dialog will be called from several perspectives (history, conflicts etc.)</param>
        public CompareViewVersionsForm(BELLEROObj currentBELLEROObject, VersionInfo initialVersion = null)
        {
            InitializeComponent();
            this.currentBELLEROObject = currentBELLEROObject;
            // The version list is fetched once, here, so both boxes show the same list in the same
            // order, and the same response is passed on to the comparison.
            this.pullListResponse = API.pullList(currentBELLEROObject, false);
            this.initialVersion = initialVersion;
        }

        public void LoadViewVersions(BELLEROObj currentBELLEROObject, ComboBox ViewVersionComboBox, long seqNumber)
        {
            // Bind the whole VersionInfo to the combobox and per alternative (and example) method,
            // specify in DisplayMember the string of the property (ie. the field) of the object to use 
            // for the content of the combo-box:
            //http://msdn.microsoft.com/en-us/library/system.windows.forms.combobox.displaymember.aspx
            var v = new DataTable();
            var value = v.Columns.Add("Value", typeof(VersionInfo));
            var display = v.Columns.Add("Display", typeof(string));

            // List all versions in combo box
            int i = 0;
            // With an empty list this is -1, which leaves the box with no selection; OK then fails
            // inside its catch and shows the comparison error.
            int selectedIndex = (this.pullListResponse.versionsInfo.Count - 1); // default is top most list item
            foreach (VersionInfo versionInfo in this.pullListResponse.versionsInfo)
            {
                // Update title of latest revision
                string text = versionInfo.timestamp.ToString();

                // Only the last entry gets the latest-version label, so the list is taken to be
                // ordered oldest first.
                if (i == this.pullListResponse.versionsInfo.Count - 1)
                {
                    text += " " + Strings.VERSIONING_LATEST_VERSION + " revision";
                }

                v.Rows.Add(versionInfo, text);

                // Take care on the sequence number - default is topmost item if no match found
                if (seqNumber >= 0 && versionInfo.sequenceNumber == seqNumber)
                {
                    selectedIndex = i;
                }

                i++;
            }

            // Each call builds its own table. Binding both boxes to one source would make them
            // share one current row, so they could not differ.
            ViewVersionComboBox.DataSource = v;
            ViewVersionComboBox.DisplayMember = "Display";
            ViewVersionComboBox.ValueMember = "Value";
            // The index is set after binding so it refers to the rows just added.
            ViewVersionComboBox.SelectedIndex = selectedIndex;
        }

        private void CompareViewVersionsForm_Load(object sender, EventArgs e)
        {
            try
            {
                if (this.initialVersion != null)
                {
                    LoadViewVersions(this.currentBELLEROObject, ViewVersionComboBox,
                        this.initialVersion.sequenceNumber);
                }
                else
                {
                    // Falls back to the object's own sequence number when it has no version info.
                    LoadViewVersions(this.currentBELLEROObject, ViewVersionComboBox,
                        this.currentBELLEROObject.versionInfo == null ?
                        this.currentBELLEROObject.sequenceNumber :
                        this.currentBELLEROObject.versionInfo.sequenceNumber);
                }

                // Passing -1 makes the second box default to the topmost version.
                LoadViewVersions(this.currentBELLEROObject, CompareWithComboBox, -1);
            }
            catch (Exception ex)
            {
                Logger.Error("Compare view versions error", ex);

                CustomMessageBox msgBox = new CustomMessageBox(Strings.DIFF_FORM_ERROR,
                        Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                DialogResult res = msgBox.ShowDialog();

                msgBox.Dispose();
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Check that they're not the same and give warning otherwise
                VersionInfo versionLeft = (VersionInfo)ViewVersionComboBox.SelectedValue;
                VersionInfo versionRight = (VersionInfo)CompareWithComboBox.SelectedValue;

                // Versions are treated as equal by sequence number alone.
                if (versionLeft.sequenceNumber == versionRight.sequenceNumber)
                {
                    CustomMessageBox msgBox = new CustomMessageBox(Strings.DIFF_SAME_VERSION_ERROR,
                        Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                    DialogResult res = msgBox.ShowDialog();

                    msgBox.Dispose();
                    return;
                }

                // Opens the differencer on the specific version
                this.TopMost = false;
                this.Enabled = false;

                Addin.myUserControl.compareVersion(versionLeft, versionRight, this.currentBELLEROObject, this.pullListResponse);

                this.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("Compare view versions error", ex);

                this.Enabled = true;

                CustomMessageBox msgBox = new CustomMessageBox(Strings.DIFF_ERROR,
                        Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                DialogResult res = msgBox.ShowDialog();

                msgBox.Dispose();
            }
        }

        private void swapVersionsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Swap left compare combo box with right compare combo box
                int selectedIndexLeft = ViewVersionComboBox.SelectedIndex;
                // Swapping by index works because both boxes are bound to the same list in the
                // same order.
                ViewVersionComboBox.SelectedIndex = CompareWithComboBox.SelectedIndex;
                CompareWithComboBox.SelectedIndex = selectedIndexLeft;
            }
            catch (Exception ex)
            {
                Logger.Error("Swap versions error", ex);
            }
        }

        #region Private variables
        private BELLEROObj currentBELLEROObject;
        private Common.ClientPullListResponse pullListResponse;
        private Common.VersionInfo initialVersion;
        #endregion
    }
}
