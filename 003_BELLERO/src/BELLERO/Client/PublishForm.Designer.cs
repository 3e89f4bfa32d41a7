namespace BELLERO.Client
{
    using System.Windows.Forms;
    using System.ComponentModel;
    
    public partial class PublishForm
    {
        private IContainer components;
        
        private System.Windows.Forms.Button okButton;
        
        private System.Windows.Forms.Button cancelButton;
        
        private System.Windows.Forms.Label descriptionLabel;
        
        private System.Windows.Forms.Label commentLabel;
        
        private System.Windows.Forms.Label updatePasswordLabel;
        
        public System.Windows.Forms.TextBox descriptionTextBox;
        
        public System.Windows.Forms.TextBox commentTextBox;
        
        public System.Windows.Forms.ErrorProvider errorProvider;
        
        public System.Windows.Forms.CheckBox termsConditionsCheckBox;
        
        private System.Windows.Forms.LinkLabel termsLinkLabel;
        
        private System.Windows.Forms.Label termsLabel;
        
        private System.Windows.Forms.LinkLabel privacyLinkLabel;
        
        private System.Windows.Forms.Label privacyLabel;
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ((this.components != null))
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PublishForm));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.descriptionTextBox = new System.Windows.Forms.TextBox();
            this.commentTextBox = new System.Windows.Forms.TextBox();
            this.commentLabel = new System.Windows.Forms.Label();
            this.updatePasswordLabel = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.termsConditionsCheckBox = new System.Windows.Forms.CheckBox();
            this.termsLabel = new System.Windows.Forms.Label();
            this.termsLinkLabel = new System.Windows.Forms.LinkLabel();
            this.privacyLabel = new System.Windows.Forms.Label();
            this.privacyLinkLabel = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // ok
            // 
            resources.ApplyResources(this.okButton, "ok");
            this.errorProvider.SetIconAlignment(this.okButton, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("ok.IconAlignment"))));
            this.okButton.Name = "ok";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancel
            // 
            resources.ApplyResources(this.cancelButton, "cancel");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.errorProvider.SetIconAlignment(this.cancelButton, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("cancel.IconAlignment"))));
            this.cancelButton.Name = "cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // description
            // 
            resources.ApplyResources(this.descriptionLabel, "description");
            this.errorProvider.SetIconAlignment(this.descriptionLabel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("description.IconAlignment"))));
            this.descriptionLabel.Name = "description";
            // 
            // descriptionTextBox
            // 
            this.errorProvider.SetIconAlignment(this.descriptionTextBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("descriptionTextBox.IconAlignment"))));
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            // 
            // commentTextBox
            // 
            this.errorProvider.SetIconAlignment(this.commentTextBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("commentTextBox.IconAlignment"))));
            resources.ApplyResources(this.commentTextBox, "commentTextBox");
            this.commentTextBox.Name = "commentTextBox";
            // 
            // comment
            // 
            resources.ApplyResources(this.commentLabel, "comment");
            this.errorProvider.SetIconAlignment(this.commentLabel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("comment.IconAlignment"))));
            this.commentLabel.Name = "comment";
            // 
            // updatePassword
            // 
            this.errorProvider.SetIconAlignment(this.updatePasswordLabel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("updatePassword.IconAlignment"))));
            resources.ApplyResources(this.updatePasswordLabel, "updatePassword");
            this.updatePasswordLabel.Name = "updatePassword";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // termsConditionsCheckBox
            // 
            resources.ApplyResources(this.termsConditionsCheckBox, "termsConditionsCheckBox");
            this.termsConditionsCheckBox.Name = "termsConditionsCheckBox";
            this.termsConditionsCheckBox.UseVisualStyleBackColor = true;
            // 
            // tyc2
            // 
            resources.ApplyResources(this.termsLabel, "tyc2");
            this.termsLabel.Name = "tyc2";
            // 
            // ca28cb5c925f01785fd9b622be72d7f47
            // 
            resources.ApplyResources(this.termsLinkLabel, "ca28cb5c925f01785fd9b622be72d7f47");
            this.termsLinkLabel.Name = "ca28cb5c925f01785fd9b622be72d7f47";
            this.termsLinkLabel.TabStop = true;
            this.termsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.TermsLinkLabel_LinkClicked);
            // 
            // cf8329b703d247d0bfcce8597b8607dae
            // 
            resources.ApplyResources(this.privacyLabel, "cf8329b703d247d0bfcce8597b8607dae");
            this.privacyLabel.Name = "cf8329b703d247d0bfcce8597b8607dae";
            // 
            // cfcb45dae1d7b450508c1e1f5c4db0c10
            // 
            resources.ApplyResources(this.privacyLinkLabel, "cfcb45dae1d7b450508c1e1f5c4db0c10");
            this.privacyLinkLabel.Name = "cfcb45dae1d7b450508c1e1f5c4db0c10";
            this.privacyLinkLabel.TabStop = true;
            this.privacyLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.PrivacyLinkLabel_LinkClicked);
            // 
            // PublishForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.privacyLinkLabel);
            this.Controls.Add(this.privacyLabel);
            this.Controls.Add(this.termsLinkLabel);
            this.Controls.Add(this.termsLabel);
            this.Controls.Add(this.termsConditionsCheckBox);
            this.Controls.Add(this.updatePasswordLabel);
            this.Controls.Add(this.commentLabel);
            this.Controls.Add(this.commentTextBox);
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.Name = "PublishForm";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
