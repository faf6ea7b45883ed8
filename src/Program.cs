/*
 * Runs a stationNeigh window as the app's main form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace GBus
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new stationNeigh());
        }
    }
}
