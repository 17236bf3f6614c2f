using System;
using System.Windows.Forms;

namespace sellaFen
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new OzFrmMain());
        }
    }
}
