// The start program (see README): plays Outlook's part for the add-in. It starts the stand-in
// Outlook, loads the add-in as Outlook loads a COM add-in (OnConnection, OnStartupComplete), runs
// the explorer window, and unloads the add-in when the window closes.
using System;
using System.Configuration;
using System.IO;
using Extensibility;
using RALLAZO.TfsOutlookAddin;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace RALLAZO.Start
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // The TFS stand-in's store: TFS_STORE, else "TfsStore" of App.config taken from the program's folder.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TFS_STORE")))
            {
                Environment.SetEnvironmentVariable("TFS_STORE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["TfsStore"]));
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            Outlook.Application outlook = new Outlook.Application();
            Connect addIn = new Connect();
            outlook.AddIn = addIn;
            Array custom = new object[0];
            addIn.OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addIn.OnStartupComplete(ref custom);
            System.Windows.Forms.Application.Run(outlook.ActiveExplorer());
            addIn.OnBeginShutdown(ref custom);
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }
}
