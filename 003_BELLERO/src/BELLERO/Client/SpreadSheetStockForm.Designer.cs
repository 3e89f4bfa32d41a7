namespace BELLERO.Client
{
    partial class SpreadSheetStockForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpreadSheetStockForm));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.stockTab = new System.Windows.Forms.TabPage();
            this.label4 = new System.Windows.Forms.Label();
            this.endstdtLive = new System.Windows.Forms.RadioButton();
            this.endstdtManual = new System.Windows.Forms.RadioButton();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.endDatePicker = new System.Windows.Forms.DateTimePicker();
            this.beginDatePicker = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.tabControl1.SuspendLayout();
            this.stockTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.stockTab);
            this.tabControl1.Multiline = true;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // stockTab
            // 
            resources.ApplyResources(this.stockTab, "stockTab");
            this.stockTab.Controls.Add(this.label4);
            this.stockTab.Controls.Add(this.endstdtLive);
            this.stockTab.Controls.Add(this.endstdtManual);
            this.stockTab.Controls.Add(this.button1);
            this.stockTab.Controls.Add(this.label1);
            this.stockTab.Controls.Add(this.endDatePicker);
            this.stockTab.Controls.Add(this.beginDatePicker);
            this.stockTab.Controls.Add(this.label3);
            this.stockTab.Controls.Add(this.pictureBox2);
            this.stockTab.Controls.Add(this.label2);
            this.stockTab.Controls.Add(this.comboBox1);
            this.stockTab.Name = "stockTab";
            this.stockTab.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // endstdtLive
            // 
            resources.ApplyResources(this.endstdtLive, "endstdtLive");
            this.endstdtLive.Name = "endstdtLive";
            this.endstdtLive.TabStop = true;
            this.endstdtLive.UseVisualStyleBackColor = true;
            this.endstdtLive.CheckedChanged += new System.EventHandler(this.endstdtChanged);
            // 
            // endstdtManual
            // 
            resources.ApplyResources(this.endstdtManual, "endstdtManual");
            this.endstdtManual.Name = "endstdtManual";
            this.endstdtManual.TabStop = true;
            this.endstdtManual.UseVisualStyleBackColor = true;
            this.endstdtManual.CheckedChanged += new System.EventHandler(this.endstdtChanged);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.buttonSeek_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // endDatePicker
            // 
            resources.ApplyResources(this.endDatePicker, "endDatePicker");
            this.endDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.endDatePicker.Name = "endDatePicker";
            // 
            // beginDatePicker
            // 
            resources.ApplyResources(this.beginDatePicker, "beginDatePicker");
            this.beginDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.beginDatePicker.Name = "beginDatePicker";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Image = global::SheetExport.ImageResources.bellero_stock_logo;
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // comboBox1
            // 
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.comboBox1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Name = "comboBox1";
            // 
            // SpreadSheetStockForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SpreadSheetStockForm";
            this.tabControl1.ResumeLayout(false);
            this.stockTab.ResumeLayout(false);
            this.stockTab.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage stockTab;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton endstdtLive;
        private System.Windows.Forms.RadioButton endstdtManual;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker endDatePicker;
        private System.Windows.Forms.DateTimePicker beginDatePicker;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBox1;

    }
}
