namespace ServerApp
{
    partial class MainForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.tbCommandLine = new System.Windows.Forms.TextBox();
            this.tbWorkload = new System.Windows.Forms.TextBox();
            this.actionInProgress = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // tbCommandLine
            // 
            this.tbCommandLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbCommandLine.Location = new System.Drawing.Point(10, 11);
            this.tbCommandLine.Margin = new System.Windows.Forms.Padding(2);
            this.tbCommandLine.Name = "tbCommandLine";
            this.tbCommandLine.Size = new System.Drawing.Size(767, 20);
            this.tbCommandLine.TabIndex = 0;
            this.tbCommandLine.Visible = false;
            // 
            // tbWorkload
            // 
            this.tbWorkload.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbWorkload.Location = new System.Drawing.Point(9, 33);
            this.tbWorkload.Margin = new System.Windows.Forms.Padding(2);
            this.tbWorkload.Multiline = true;
            this.tbWorkload.Name = "tbWorkload";
            this.tbWorkload.Size = new System.Drawing.Size(767, 127);
            this.tbWorkload.TabIndex = 1;
            // 
            // actionInProgress
            // 
            this.actionInProgress.Location = new System.Drawing.Point(10, 164);
            this.actionInProgress.Margin = new System.Windows.Forms.Padding(2);
            this.actionInProgress.Name = "actionInProgress";
            this.actionInProgress.Size = new System.Drawing.Size(767, 19);
            this.actionInProgress.TabIndex = 6;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 196);
            this.Controls.Add(this.actionInProgress);
            this.Controls.Add(this.tbCommandLine);
            this.Controls.Add(this.tbWorkload);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "MainForm";
            this.Text = "Windows 8 Company Store Desktop";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tbCommandLine;
        private System.Windows.Forms.TextBox tbWorkload;
        private System.Windows.Forms.ProgressBar actionInProgress;
    }
}
