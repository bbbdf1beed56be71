namespace SimpleLabJack
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.chkOnline = new System.Windows.Forms.CheckBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lblDateTime = new System.Windows.Forms.Label();
            this.lblFIO0 = new System.Windows.Forms.Label();
            this.btnDump = new System.Windows.Forms.Button();
            this.lblWrongCount = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // chkOnline
            // 
            this.chkOnline.AutoSize = true;
            this.chkOnline.Location = new System.Drawing.Point(251, 21);
            this.chkOnline.Name = "chkOnline";
            this.chkOnline.Size = new System.Drawing.Size(73, 24);
            this.chkOnline.TabIndex = 0;
            this.chkOnline.Text = "Online";
            this.chkOnline.UseVisualStyleBackColor = true;
            this.chkOnline.CheckedChanged += new System.EventHandler(this.chkOnline_CheckedChanged);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lblDateTime
            // 
            this.lblDateTime.AutoSize = true;
            this.lblDateTime.Location = new System.Drawing.Point(239, 721);
            this.lblDateTime.Name = "lblDateTime";
            this.lblDateTime.Size = new System.Drawing.Size(93, 20);
            this.lblDateTime.TabIndex = 1;
            this.lblDateTime.Text = "lblDateTime";
            // 
            // lblFIO0
            // 
            this.lblFIO0.AutoSize = true;
            this.lblFIO0.Location = new System.Drawing.Point(239, 698);
            this.lblFIO0.Name = "lblFIO0";
            this.lblFIO0.Size = new System.Drawing.Size(60, 20);
            this.lblFIO0.TabIndex = 2;
            this.lblFIO0.Text = "lblFIO0";
            // 
            // btnDump
            // 
            this.btnDump.Location = new System.Drawing.Point(282, 126);
            this.btnDump.Name = "btnDump";
            this.btnDump.Size = new System.Drawing.Size(126, 30);
            this.btnDump.TabIndex = 3;
            this.btnDump.Text = "Dump _aData";
            this.btnDump.UseVisualStyleBackColor = true;
            this.btnDump.Click += new System.EventHandler(this.btnDump_Click);
            // 
            // lblWrongCount
            // 
            this.lblWrongCount.AutoSize = true;
            this.lblWrongCount.Location = new System.Drawing.Point(281, 180);
            this.lblWrongCount.Name = "lblWrongCount";
            this.lblWrongCount.Size = new System.Drawing.Size(114, 20);
            this.lblWrongCount.TabIndex = 4;
            this.lblWrongCount.Text = "lblWrongCount";
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 850);
            this.Controls.Add(this.lblWrongCount);
            this.Controls.Add(this.btnDump);
            this.Controls.Add(this.lblFIO0);
            this.Controls.Add(this.lblDateTime);
            this.Controls.Add(this.chkOnline);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Simple LabJack";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox chkOnline;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label lblDateTime;
        private System.Windows.Forms.Label lblFIO0;
        private System.Windows.Forms.Button btnDump;
        private System.Windows.Forms.Label lblWrongCount;
    }
}
