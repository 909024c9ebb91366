/*
 * Starts the Windows Forms application on a single-threaded apartment thread with visual styles
 * on, and runs Form1 until it closes.
 */
using System;
using Maintenance;
using System.Windows.Forms;
using System.Data.SqlTypes;
using System.Data.SqlClient;    // 使用 SQL Server .NET Data Provider 

namespace Maintenance
{
    public class Startup
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Maintenance.Form1());
        }
    }
}
