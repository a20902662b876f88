namespace WordAddIn_eN_xml
{
    partial class SerienBriefSendDialog
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">true, wenn verwaltete Ressourcen gelöscht werden sollen</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerienBriefSendDialog));
            this.checkBoxIsColored = new System.Windows.Forms.CheckBox();
            this.checkBoxIsDuplex = new System.Windows.Forms.CheckBox();
            this.buttonSend = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.numericUpDownTo = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownFrom = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.radioButtonSendSelected = new System.Windows.Forms.RadioButton();
            this.radioButtonSendAll = new System.Windows.Forms.RadioButton();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrom)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxIsColored
            // 
            this.checkBoxIsColored.AutoSize = true;
            this.checkBoxIsColored.Location = new System.Drawing.Point(15, 19);
            this.checkBoxIsColored.Name = "checkBoxIsColored";
            this.checkBoxIsColored.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.checkBoxIsColored.Size = new System.Drawing.Size(74, 17);
            this.checkBoxIsColored.TabIndex = 1;
            this.checkBoxIsColored.Text = "Farbdruck";
            this.checkBoxIsColored.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxIsColored.UseVisualStyleBackColor = true;
            // 
            // checkBoxIsDuplex
            // 
            this.checkBoxIsDuplex.AutoSize = true;
            this.checkBoxIsDuplex.Location = new System.Drawing.Point(15, 42);
            this.checkBoxIsDuplex.Name = "checkBoxIsDuplex";
            this.checkBoxIsDuplex.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.checkBoxIsDuplex.Size = new System.Drawing.Size(112, 17);
            this.checkBoxIsDuplex.TabIndex = 2;
            this.checkBoxIsDuplex.Text = "Duplex (beidseitig)";
            this.checkBoxIsDuplex.UseVisualStyleBackColor = true;
            // 
            // buttonSend
            // 
            this.buttonSend.Location = new System.Drawing.Point(227, 159);
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new System.Drawing.Size(90, 28);
            this.buttonSend.TabIndex = 5;
            this.buttonSend.Text = "Versenden";
            this.buttonSend.UseVisualStyleBackColor = true;
            this.buttonSend.Click += new System.EventHandler(this.buttonSend_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxIsColored);
            this.groupBox1.Controls.Add(this.checkBoxIsDuplex);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(305, 65);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Ausgabeparameter";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.numericUpDownTo);
            this.groupBox2.Controls.Add(this.numericUpDownFrom);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.radioButtonSendSelected);
            this.groupBox2.Controls.Add(this.radioButtonSendAll);
            this.groupBox2.Location = new System.Drawing.Point(12, 83);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(305, 70);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Briefe wählen";
            // 
            // numericUpDownTo
            // 
            this.numericUpDownTo.Location = new System.Drawing.Point(212, 42);
            this.numericUpDownTo.Maximum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownTo.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownTo.Name = "numericUpDownTo";
            this.numericUpDownTo.Size = new System.Drawing.Size(80, 20);
            this.numericUpDownTo.TabIndex = 4;
            this.numericUpDownTo.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownTo.ValueChanged += new System.EventHandler(this.numericUpDownTo_ValueChanged);
            // 
            // numericUpDownFrom
            // 
            this.numericUpDownFrom.Location = new System.Drawing.Point(97, 42);
            this.numericUpDownFrom.Maximum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownFrom.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownFrom.Name = "numericUpDownFrom";
            this.numericUpDownFrom.Size = new System.Drawing.Size(80, 20);
            this.numericUpDownFrom.TabIndex = 3;
            this.numericUpDownFrom.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownFrom.ValueChanged += new System.EventHandler(this.numericUpDownFrom_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(183, 44);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(23, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "bis:";
            // 
            // radioButtonSendSelected
            // 
            this.radioButtonSendSelected.AutoSize = true;
            this.radioButtonSendSelected.Location = new System.Drawing.Point(15, 42);
            this.radioButtonSendSelected.Name = "radioButtonSendSelected";
            this.radioButtonSendSelected.Size = new System.Drawing.Size(76, 17);
            this.radioButtonSendSelected.TabIndex = 2;
            this.radioButtonSendSelected.TabStop = true;
            this.radioButtonSendSelected.Text = "Briefe von:";
            this.radioButtonSendSelected.UseVisualStyleBackColor = true;
            // 
            // radioButtonSendAll
            // 
            this.radioButtonSendAll.AutoSize = true;
            this.radioButtonSendAll.Location = new System.Drawing.Point(15, 19);
            this.radioButtonSendAll.Name = "radioButtonSendAll";
            this.radioButtonSendAll.Size = new System.Drawing.Size(95, 17);
            this.radioButtonSendAll.TabIndex = 1;
            this.radioButtonSendAll.TabStop = true;
            this.radioButtonSendAll.Text = "Alle versenden";
            this.radioButtonSendAll.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(131, 159);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(90, 28);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // SerienBriefSendDialog
            // 
            this.AcceptButton = this.buttonSend;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(329, 196);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonSend);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SerienBriefSendDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Serienbrief versenden...";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrom)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.CheckBox checkBoxIsColored;
        private System.Windows.Forms.CheckBox checkBoxIsDuplex;
        private System.Windows.Forms.Button buttonSend;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButtonSendAll;
        private System.Windows.Forms.RadioButton radioButtonSendSelected;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDownFrom;
        private System.Windows.Forms.NumericUpDown numericUpDownTo;
        private System.Windows.Forms.Button buttonCancel;
    }
}
