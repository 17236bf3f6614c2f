using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace sellaFen
{
    /// <summary>
    /// Help > About: the program's name and version.
    /// </summary>
    public class OzAbout : Form
    {
        public OzAbout()
        {
            AssemblyName myAssemblyName = Assembly.GetExecutingAssembly().GetName();
            Label lblAbout = new Label();
            lblAbout.AutoSize = true;
            lblAbout.Location = new Point(12, 12);
            lblAbout.Text = "Lorrario Firmware Download Utility\n"
                + String.Format("Version {0}.{1}", myAssemblyName.Version.Major, myAssemblyName.Version.Minor);
            Button bOk = new Button();
            bOk.Text = "OK";
            bOk.Location = new Point(200, 60);
            bOk.Click += (sender, e) => Close();
            Controls.Add(lblAbout);
            Controls.Add(bOk);
            AcceptButton = bOk;
            ClientSize = new Size(290, 95);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Text = "About";
        }
    }
}
