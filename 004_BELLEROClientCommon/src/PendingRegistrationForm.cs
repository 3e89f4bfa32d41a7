/*
 * Builds a fixed-size dialog in code with no designer file: a message label, a link that asks for
 * the activation mail again, and an OK button that closes the form when it is shown modally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BELLERO.Client.Common
{
    /// <summary>
    /// Shown when the server answers 425: the account's registration is not yet confirmed. The
    /// link asks for the activation mail again through Configurator.UI_ResendActivation, which
    /// closes the form.
    /// </summary>
    public class PendingRegistrationForm : Form
    {
        private Label messageLabel;
        private LinkLabel resendLink;
        private Button okButton;

        public PendingRegistrationForm()
        {
            Text = Strings.ERROR_MSG_TITLE;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // The controls are placed in pixels inside this 380 by 140 client area. For example,
            // the OK button's left edge is 293 and its width is 75, so it ends at 368, which
            // leaves the same 12 pixel margin as the labels on the left.
            ClientSize = new Size(380, 140);

            messageLabel = new Label
            {
                Text = Strings.PENDING_REGISTRATION_ERROR,
                Location = new Point(12, 12),
                Size = new Size(356, 60)
            };
            resendLink = new LinkLabel
            {
                Text = Strings.PENDING_REGISTRATION_LINK,
                Location = new Point(12, 78),
                Size = new Size(356, 20)
            };
            resendLink.LinkClicked += (sender, e) => Configurator.UI_ResendActivation(this);
            okButton = new Button
            {
                Text = Strings.OK,
                DialogResult = DialogResult.OK,
                Location = new Point(293, 105),
                Size = new Size(75, 25)
            };

            Controls.Add(messageLabel);
            Controls.Add(resendLink);
            Controls.Add(okButton);
            // Setting AcceptButton makes Enter press OK. Because the button's DialogResult is OK,
            // pressing it closes a form opened with ShowDialog and returns DialogResult.OK.
            AcceptButton = okButton;
        }
    }
}
