using System;
using System.Windows.Forms;

namespace Force.yarTemp.timeGraph
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
        }
    }
}
