namespace Acclimate_Crash_Reporter
{
    partial class CrashReporter
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(CrashReporter));
            SubmitButton = new System.Windows.Forms.Button();
            AbortButton = new System.Windows.Forms.Button();
            MessageBox = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            IncludedFilesList = new System.Windows.Forms.Label();
            EmailBox = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // SubmitButton
            // 
            SubmitButton.BackColor = System.Drawing.Color.FromArgb(0xC0, 0xFF, 0xC0);
            resources.ApplyResources(SubmitButton, "SubmitButton");
            SubmitButton.Name = "SubmitButton";
            SubmitButton.UseVisualStyleBackColor = false;
            SubmitButton.Click += this.button1_Click;
            // 
            // AbortButton
            // 
            AbortButton.BackColor = System.Drawing.Color.LightCoral;
            resources.ApplyResources(AbortButton, "AbortButton");
            AbortButton.Name = "AbortButton";
            AbortButton.UseVisualStyleBackColor = false;
            AbortButton.Click += this.AbortButton_Click;
            // 
            // MessageBox
            // 
            resources.ApplyResources(MessageBox, "MessageBox");
            MessageBox.Name = "MessageBox";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // IncludedFilesList
            // 
            resources.ApplyResources(IncludedFilesList, "IncludedFilesList");
            IncludedFilesList.Name = "IncludedFilesList";
            // 
            // EmailBox
            // 
            resources.ApplyResources(EmailBox, "EmailBox");
            EmailBox.Name = "EmailBox";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // CrashReporter
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(label3);
            Controls.Add(EmailBox);
            Controls.Add(IncludedFilesList);
            Controls.Add(label4);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(MessageBox);
            Controls.Add(AbortButton);
            Controls.Add(SubmitButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CrashReporter";
            this.Load += this.Form1_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button SubmitButton;
        private System.Windows.Forms.Button AbortButton;
        private System.Windows.Forms.TextBox MessageBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label IncludedFilesList;
        private System.Windows.Forms.TextBox EmailBox;
        private System.Windows.Forms.Label label3;
    }
}
