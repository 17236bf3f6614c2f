using System;
using System.Drawing;
using System.Windows.Forms;

namespace sellaFen
{
    /// <summary>
    /// The debug log window that F8 shows. Closing it only hides it, so it keeps its lines and can
    /// be shown again.
    /// </summary>
    public class DebugLog : Form
    {
        private TextBox txtLog;

        public DebugLog()
        {
            txtLog = new TextBox();
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            txtLog.Dock = DockStyle.Fill;
            Controls.Add(txtLog);
            ClientSize = new Size(480, 300);
            Text = "Debug Log";
        }

        public void WriteLine(string line)
        {
            txtLog.AppendText(line + Environment.NewLine);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
