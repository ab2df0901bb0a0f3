using System;
using System.Windows.Forms;

namespace AirClick
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new ACMainForm(Application.ProductVersion));
        }
    }
}
