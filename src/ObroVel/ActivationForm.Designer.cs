namespace ObroVel
{
    partial class ActivationForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationForm));
            this.activatedFeaturesListview = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.buttonActivate = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.serialTextbox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.featuresCombobox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.deviceIPControl = new TelvoTix.IPAddressControl();
            this.activationKeyTextbox = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // activatedFeaturesListview
            // 
            this.activatedFeaturesListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.activatedFeaturesListview.HideSelection = false;
            this.activatedFeaturesListview.Location = new System.Drawing.Point(167, 6);
            this.activatedFeaturesListview.Name = "activatedFeaturesListview";
            this.activatedFeaturesListview.Size = new System.Drawing.Size(159, 206);
            this.activatedFeaturesListview.TabIndex = 0;
            this.activatedFeaturesListview.UseCompatibleStateImageBehavior = false;
            this.activatedFeaturesListview.View = System.Windows.Forms.View.Details;
            this.activatedFeaturesListview.MouseClick += new System.Windows.Forms.MouseEventHandler(this.activatedFeaturesListview_MouseClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Activated Features";
            this.columnHeader1.Width = 153;
            // 
            // buttonActivate
            // 
            this.buttonActivate.Location = new System.Drawing.Point(69, 181);
            this.buttonActivate.Name = "buttonActivate";
            this.buttonActivate.Size = new System.Drawing.Size(75, 23);
            this.buttonActivate.TabIndex = 1;
            this.buttonActivate.Text = "Activate";
            this.buttonActivate.UseVisualStyleBackColor = true;
            this.buttonActivate.Click += new System.EventHandler(this.OnActivateButtonClick);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.serialTextbox);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.featuresCombobox);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.deviceIPControl);
            this.groupBox1.Controls.Add(this.activationKeyTextbox);
            this.groupBox1.Controls.Add(this.buttonActivate);
            this.groupBox1.Location = new System.Drawing.Point(5, -1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(156, 213);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 60);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(73, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Serial Number";
            // 
            // serialTextbox
            // 
            this.serialTextbox.BackColor = System.Drawing.Color.White;
            this.serialTextbox.Location = new System.Drawing.Point(9, 76);
            this.serialTextbox.Name = "serialTextbox";
            this.serialTextbox.Size = new System.Drawing.Size(135, 20);
            this.serialTextbox.TabIndex = 8;
            this.serialTextbox.TextChanged += new System.EventHandler(this.featuresSerialTextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 99);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Feature";
            // 
            // featuresCombobox
            // 
            this.featuresCombobox.FormattingEnabled = true;
            this.featuresCombobox.Location = new System.Drawing.Point(9, 115);
            this.featuresCombobox.Name = "featuresCombobox";
            this.featuresCombobox.Size = new System.Drawing.Size(135, 21);
            this.featuresCombobox.TabIndex = 6;
            this.featuresCombobox.TextChanged += new System.EventHandler(this.featuresSerialTextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 139);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Activation Key";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "IP Address";
            // 
            // deviceIPControl
            // 
            this.deviceIPControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.deviceIPControl.BackColor = System.Drawing.Color.White;
            this.deviceIPControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.deviceIPControl.IPAddress = ((System.Net.IPAddress)(resources.GetObject("deviceIPControl.IPAddress")));
            this.deviceIPControl.Location = new System.Drawing.Point(9, 32);
            this.deviceIPControl.MinimumSize = new System.Drawing.Size(135, 25);
            this.deviceIPControl.Name = "deviceIPControl";
            this.deviceIPControl.Padding = new System.Windows.Forms.Padding(2);
            this.deviceIPControl.Readonly = true;
            this.deviceIPControl.Size = new System.Drawing.Size(135, 25);
            this.deviceIPControl.TabIndex = 3;
            // 
            // activationKeyTextbox
            // 
            this.activationKeyTextbox.Location = new System.Drawing.Point(9, 155);
            this.activationKeyTextbox.Name = "activationKeyTextbox";
            this.activationKeyTextbox.Size = new System.Drawing.Size(135, 20);
            this.activationKeyTextbox.TabIndex = 2;
            // 
            // ActivationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(333, 217);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.activatedFeaturesListview);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ActivationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Activation";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView activatedFeaturesListview;
        private System.Windows.Forms.Button buttonActivate;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox activationKeyTextbox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox featuresCombobox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private TelvoTix.IPAddressControl deviceIPControl;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox serialTextbox;
        private System.Windows.Forms.ColumnHeader columnHeader1;
    }
}
