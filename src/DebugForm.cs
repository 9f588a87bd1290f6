/*
 * Read-only log window: Error appends text and can raise the window, and a user close only hides
 * it, so one instance keeps its log.
 */
using System;
using System.Windows.Forms;

namespace HHD264
{
    public class DebugForm : Form
    {
        private System.Windows.Forms.TextBox textBoxDebugFormLog;

        public DebugForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.textBoxDebugFormLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBoxDebugFormLog
            // 
            this.textBoxDebugFormLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxDebugFormLog.Multiline = true;
            this.textBoxDebugFormLog.Name = "textBoxDebugFormLog";
            this.textBoxDebugFormLog.ReadOnly = true;
            this.textBoxDebugFormLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxDebugFormLog.TabIndex = 0;
            // 
            // DebugForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 240);
            this.Controls.Add(this.textBoxDebugFormLog);
            this.Name = "DebugForm";
            this.Text = "Debug";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DebugForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public void Error(string Message, bool ShowForm, Exception Err)
        {
            if (Err != null)
            {
                // Each "\n" becomes Environment.NewLine below, but Message itself gets no line
                // break, so callers end it with "\n" to keep entries apart.
                Message += Err.Message + "\n";
            }
            textBoxDebugFormLog.AppendText(Message.Replace("\n", Environment.NewLine));
            if (ShowForm)
            {
                this.Show();
                this.BringToFront();
            }
        }

        private void DebugForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling and hiding keep the instance usable for later Error calls.
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
