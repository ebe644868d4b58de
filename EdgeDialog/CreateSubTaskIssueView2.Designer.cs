namespace EdgeDialog.Forms
{
    partial class CreateSubTaskIssueView2
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox picBxLoading;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateSubTaskIssueView2));
            this.webView1 = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.panel1 = new System.Windows.Forms.Panel();
            this.picBxLoading = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.webView1)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBxLoading)).BeginInit();
            this.SuspendLayout();
            // 
            // webView1
            // 
            this.webView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView1.Location = new System.Drawing.Point(0, 0);
            this.webView1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webView1.Name = "webView1";
            this.webView1.Size = new System.Drawing.Size(716, 181);
            this.webView1.TabIndex = 0;
            this.webView1.NavigationCompleted += this.webView1_NavigationCompletedAsync;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.picBxLoading);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(716, 181);
            this.panel1.TabIndex = 10;
            // 
            // picBxLoading
            // 
            this.picBxLoading.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.picBxLoading.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.picBxLoading.Image = ((System.Drawing.Image)(resources.GetObject("picBxLoading.Image")));
            this.picBxLoading.Location = new System.Drawing.Point(343, 57);
            this.picBxLoading.Name = "picBxLoading";
            this.picBxLoading.Size = new System.Drawing.Size(59, 52);
            this.picBxLoading.TabIndex = 3;
            this.picBxLoading.TabStop = false;
            this.picBxLoading.UseWaitCursor = true;
            // 
            // CreateSubTaskIssue
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(716, 181);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.webView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CreateSubTaskIssue";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Create Sub-task";
            ((System.ComponentModel.ISupportInitialize)(this.webView1)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picBxLoading)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
