using System;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace RALLAZO.Infrastructures {
    /// <summary>
    /// Class to execute the command line utility on remote machine, download the output and 
    /// display it.
    /// </summary>
    public static class RemoteExecute {

        #region Public members
        /// <summary>
        /// Executes the command on particular machine and return execution result.
        /// </summary>
        /// <param name="command">Command to execute.</param>
        /// <param name="arguments">Additional arguments.</param>
        /// <param name="machineName">Machine name.</param>
        /// <returns>Execution result.</returns>
        public static string ExecuteCommand(string command, string arguments, string machineName) {
            // Writes RemoteExecute.bat into the current directory, which is the directory RE.exe
            // is started from below.
            CreateBatchFile(command, arguments);
            // The utility's own console output is not used; the result comes from the file the
            // batch file redirected to.
            string outputRemote = ExecuteRemoteExecute(machineName);
            // The output file lies next to the command. For example, C:\tools\app.exe gives
            // C:\tools\WarehouseRemoteExecute.txt.
            string outputFile = Path.Combine(Path.GetDirectoryName(command), "WarehouseRemoteExecute.txt");
            return ReadRemoteFile(outputFile, machineName);
        }

        /// <summary>
        /// Reads the remote file.
        /// </summary>
        /// <param name="path">The path to remote file.</param>
        /// <param name="machineName">Machine name where file is located.</param>
        /// <returns>File content if file exists, empty string otherwise.</returns>
        public static string ReadRemoteFile(string path, string machineName) {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "path");
            // A local drive path is mapped to the administrative share. For example,
            // C:\tools\out.txt on MACHINE becomes \\MACHINE\C$\tools\out.txt. The path must start
            // with a drive letter, colon and backslash.
            string remotePath = string.Format(CultureInfo.InvariantCulture, @"\\{0}\{1}$\{2}", machineName, path[0], path.Substring(3));

            // A missing output file gives an empty string, not an error.
            if (!File.Exists(remotePath)) {
                return string.Empty;
            }

            string fileContent = string.Empty;
            StreamReader sr = null;
            try {
                sr = new StreamReader(remotePath);
                fileContent = sr.ReadToEnd();
            } finally {
                if (sr != null) {
                    sr.Close();
                }
            }
            return fileContent;
        }

        /// <summary>
        /// Executes the utility on local machine.
        /// </summary>
        /// <param name="command">Command to execute.</param>
        /// <param name="args">Command line arguments.</param>
        /// <param name="workingDirectory">Working directory.</param>
        /// <returns></returns>
        public static string ExecuteUtility(string command, string args, string workingDirectory) {
            ProcessStartInfo psi = new ProcessStartInfo();
            if (!string.IsNullOrEmpty(workingDirectory)) 
                psi.WorkingDirectory = workingDirectory;

            psi.FileName = command;
            psi.Arguments = args;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            // Only stdout is redirected. Anything written to stderr goes to the parent's stream.
            psi.RedirectStandardOutput = true;

            Process p = null;
            string output = string.Empty;

            try {
                p = Process.Start(psi);
                // Reading to the end before waiting prevents a deadlock when the child fills the
                // output pipe.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            } finally {
                // The process is killed only when the read or the wait threw before it exited.
                if (!(p == null || p.HasExited)) {
                    p.Kill();
                }
                if (p != null) {
                    p.Dispose();
                }
            }
            return output;
        }
        #endregion Public members

        #region Private members
        private static string ExecuteRemoteExecute(string machineName) {
            string args = string.Format(CultureInfo.InvariantCulture, "/c {0} RemoteExecute.bat", machineName);
            return ExecuteUtility("RE.exe", args, Environment.CurrentDirectory);
        }

        private static void CreateBatchFile(string command, string arguments) {
            string workingDirectory = Path.GetDirectoryName(command);
            string exeName = Path.GetFileName(command);

            StringBuilder text = new StringBuilder();
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "cd /d \"{0}\"", workingDirectory));
            // Removes old output first so that a failed run cannot return a previous result.
            text.AppendLine("del /q /f WarehouseRemoteExecute.txt");

            if (!string.IsNullOrEmpty(arguments)) {
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "set cmd={0} {1}", exeName, arguments));
            } else {
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "set cmd={0}", exeName, arguments));
            }
            // Only stdout of the command is captured in the output file.
            text.AppendLine("%cmd% > WarehouseRemoteExecute.txt");

            StreamWriter sw = null;
            try {
                // A relative path, so the file lands in the current working directory and replaces
                // any earlier one.
                sw = new StreamWriter("RemoteExecute.bat", false);
                sw.WriteLine(text.ToString());
                sw.Flush();
            } finally {
                if (sw != null) {
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Gets the Visual Studio install path.
        /// </summary>
        /// <returns>Installed Visual Studio 2005 location, or null when it is not installed.</returns>
        public static string GetVSInstallPath()
        {
            using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0")) {
                return rkey == null ? null : rkey.GetValue("InstallDir") as string;
            }
        }
        #endregion Private members
    }
}
