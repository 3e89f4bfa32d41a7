namespace BELLERO.Client
{
    partial class CompareViewVersionsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompareViewVersionsForm));
            this.ViewVersionComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.CompareWithComboBox = new System.Windows.Forms.ComboBox();
            this.okButton = new System.Windows.Forms.Button();
            this.swapVersionsButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.incompatibilityWarningLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ViewVersionComboBox
            // 
            resources.ApplyResources(this.ViewVersionComboBox, "ViewVersionComboBox");
            this.ViewVersionComboBox.FormattingEnabled = true;
            this.ViewVersionComboBox.Name = "ViewVersionComboBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // CompareWithComboBox
            // 
            resources.ApplyResources(this.CompareWithComboBox, "CompareWithComboBox");
            this.CompareWithComboBox.FormattingEnabled = true;
            this.CompareWithComboBox.Name = "CompareWithComboBox";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // swapVersionsButton
            // 
            resources.ApplyResources(this.swapVersionsButton, "swapVersionsButton");
            this.swapVersionsButton.Name = "swapVersionsButton";
            this.swapVersionsButton.UseVisualStyleBackColor = true;
            this.swapVersionsButton.Click += new System.EventHandler(this.swapVersionsButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // incompatibilityWarningLabel
            // 
            resources.ApplyResources(this.incompatibilityWarningLabel, "incompatibilityWarningLabel");
            this.incompatibilityWarningLabel.Name = "incompatibilityWarningLabel";
            // 
            // CompareViewVersionsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.incompatibilityWarningLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.swapVersionsButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.CompareWithComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ViewVersionComboBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.Name = "CompareViewVersionsForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.CompareViewVersionsForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox ViewVersionComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox CompareWithComboBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button swapVersionsButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label incompatibilityWarningLabel;
    }
}
