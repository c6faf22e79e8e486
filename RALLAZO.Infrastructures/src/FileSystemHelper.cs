using System;
using System.IO;

namespace RALLAZO.Infrastructures {
    /// <summary>
    /// Class provide operations with local file system folders and files.
    /// </summary>
    public static partial class FileSystemHelper {
        #region Public methods
        /// <summary>
        /// Makes all files in specified folder writeable.
        /// </summary>
        /// <param name="folder">Folder to iterate through.</param>
        public static void MakeAllFilesWriteable(string folder) {
            // Recurses depth-first and clears every attribute, including ReadOnly, Hidden and
            // System, on all files below the folder.
            if (String.IsNullOrEmpty(folder)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "folder");
            }

            String[] files = Directory.GetFiles(folder);
            for (int i = 0; i < files.Length; i++) {
                string file = files[i];
                File.SetAttributes(file, FileAttributes.Normal);
            }

            // Recursive part
            string[] folders = Directory.GetDirectories(folder);
            for (int i = 0; i < folders.Length; i++) {
                string subfolder = folders[i];
                MakeAllFilesWriteable(subfolder);
            }
        }

        /// <summary>
        /// Recursively deletes the folder contents.
        /// </summary>
        /// <param name="folder">Folder path.</param>
        public static void DeleteFolderContent(string folder) {
            if (String.IsNullOrEmpty(folder)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "folder");
            }

            // Clearing ReadOnly first lets File.Delete and Directory.Delete succeed on read-only
            // files.
            MakeAllFilesWriteable(folder);

            String[] files = Directory.GetFiles(folder);
            for (int i = 0; i < files.Length; i++) {
                string file = files[i];
                File.Delete(file);
            }

            // Recursive part
            string[] folders = Directory.GetDirectories(folder);
            for (int i = 0; i < folders.Length; i++) {
                string subfolder = folders[i];
                // The folder itself is kept; only its files and subfolders are removed.
                Directory.Delete(subfolder, true);
            }
        }

        /// <summary>
        /// Recursively copies the folder contents.
        /// </summary>
        /// <param name="sourceFolder">Source folder path</param>
        /// <param name="destinationFolder">Destination folder path</param>
        public static void CopyFolderContent(string sourceFolder, string destinationFolder) {
            if (String.IsNullOrEmpty(sourceFolder)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "sourceFolder");
            }
            if (String.IsNullOrEmpty(destinationFolder)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "destinationFolder");
            }

            string separator = Path.DirectorySeparatorChar.ToString();

            // A trailing separator makes the Replace below swap whole path prefixes. For example,
            // with source C:\a\ and destination D:\b\, the file C:\a\x.txt maps to D:\b\x.txt.
            if (!sourceFolder.EndsWith(separator)) {
                sourceFolder = sourceFolder + separator;
            }
            if (!destinationFolder.EndsWith(separator)) {
                destinationFolder = destinationFolder + separator;
            }

            if (!Directory.Exists(destinationFolder)) {
                Directory.CreateDirectory(destinationFolder);
            }

            String[] files = Directory.GetFiles(sourceFolder);
            for (int i = 0; i < files.Length; i++) {
                string file = files[i];
                // Existing destination files are overwritten.
                File.Copy(file, file.Replace(sourceFolder, destinationFolder), true);
            }

            // Recursive part
            string[] folders = Directory.GetDirectories(sourceFolder);
            for (int i = 0; i < folders.Length; i++) {
                string subfolder = folders[i];
                // Each subfolder is recreated under the destination by the recursive call.
                CopyFolderContent(subfolder, subfolder.Replace(sourceFolder, destinationFolder));
            }
        }

        /// <summary>
        /// Appends lines to the defined file.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <param name="lines">Lines to append.</param>
        public static void AppendLines(string filePath, string[] lines) {
            if (String.IsNullOrEmpty(filePath)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "filePath");
            }
            if (lines == null) {
                throw new ArgumentNullException("lines");
            }
            if (lines.Length == 0) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "lines");
            }

            // Checked before the writer opens, because opening in append mode does not change the
            // content. A missing file is created by the writer and counts as empty.
            bool emptyFile = !File.Exists(filePath) || IsEmptyFile(filePath);
            using (StreamWriter sw = new StreamWriter(filePath, true)) {
                // A non-empty file gets a line break first, so the new lines start on a fresh
                // line.
                if (!emptyFile) {
                    sw.WriteLine();
                }
                for (int i = 0; i < lines.Length; i++) {
                    // The last line has no trailing newline, so the next append's leading break
                    // does not leave a blank line.
                    if (i == lines.Length - 1)
                        sw.Write(lines[i]);
                    else
                        sw.WriteLine(lines[i]);
                }
                sw.Flush();
            }
        }

        /// <summary>
        /// Appends lines to the defined file.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <param name="amount">Line amount.</param>
        /// <param name="lineText">Definite line.</param>
        public static void AppendLines(string filePath, int amount, string lineText) {
            if (amount <= 0) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeLessThanOrEqualToZero, "amount");
            }
            if (lineText == null) {
                throw new ArgumentNullException("lineText");
            }

            // For example, amount 3 with text "x" appends three lines "x".
            String[] lines = new String[amount];
            for (int i = 0; i < amount; i++) {
                lines[i] = lineText;
            }
            // AppendLines rejects a null or empty filePath.
            AppendLines(filePath, lines);
        }

        /// <summary>
        /// Modifies the lines in the defined file.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <param name="amount">Line number.</param>
        /// <param name="appendText">Text to append.</param>
        public static void ModifyLines(string filePath, int amount, string appendText)
        {
            if (amount <= 0) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeLessThanOrEqualToZero, "amount");
            }
            if (appendText == null) {
                throw new ArgumentNullException("appendText");
            }

            // Builds amount copies of appendText and passes them to the array overload of
            // ModifyLines.
            String[] lines = new String[amount];
            for (int i = 0; i < amount; i++) {
                lines[i] = appendText;
            }
            ModifyLines(filePath, lines);
        }

        /// <summary>
        /// Modifies the lines in the defined file: the last lines of the file get the given texts
        /// appended, one text per line in order.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <param name="lines">Texts to append to the last lines.</param>
        public static void ModifyLines(string filePath, string[] lines)
        {
            if (String.IsNullOrEmpty(filePath)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "filePath");
            }
            if (lines == null) {
                throw new ArgumentNullException("lines");
            }
            if (lines.Length == 0) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "lines");
            }

            // As in DeleteLines, the lines at the end of the file are the ones changed. For
            // example, 5 lines with 2 texts changes lines 4 and 5.
            String[] fileLines = File.ReadAllLines(filePath);
            if (fileLines.Length < lines.Length) {
                throw new ArgumentException(Infrastructures.ErrorArgumentLengthCannotBeGreaterThanNumberOfLinesInTheFile, "lines");
            }
            int first = fileLines.Length - lines.Length;
            for (int i = 0; i < lines.Length; i++) {
                fileLines[first + i] += lines[i];
            }

            File.Delete(filePath);
            File.Create(filePath).Close();
            AppendLines(filePath, fileLines);
        }

        /// <summary>
        /// Deletes the lines in the defined file.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <param name="amount">Line number.</param>
        public static void DeleteLines(string filePath, int amount)
        {
            if (String.IsNullOrEmpty(filePath)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "filePath");
            }
            if (amount <= 0) {
                throw new ArgumentException("Argument cannot be less than or equal to zero.", "amount");
            }

            // The whole file is read into memory. Lines are removed from the end.
            String[] lines = File.ReadAllLines(filePath);
            if (lines.Length < amount) {
                throw new ArgumentException("Argument cannot be greater than number of lines in the file.", "amount");
            }

            // The file is recreated empty so that AppendLines can write the remaining lines
            // without a leading line break.
            File.Delete(filePath);
            File.Create(filePath).Close();

            // Deleting every line leaves an empty file. For example, 5 lines with amount 2 keeps
            // the first 3.
            if (lines.Length != amount) {
                Array.Resize(ref lines, lines.Length - amount);
                AppendLines(filePath, lines);
            }
        }

        /// <summary>
        /// Check to see if the file is empty or not.
        /// </summary>
        /// <param name="filePath">Path to the file to check out.</param>
        /// <returns>true if empty, false otherwise.</returns>
        public static bool IsEmptyFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "filePath");
            }

            bool emptyFile = true;
            TextReader reader = null;

            try {
                reader = new StreamReader(filePath);

                // A file is empty when it has no characters, so one that starts with an empty line
                // but has text further down is not.
                emptyFile = reader.Peek() == -1;
            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }
            return emptyFile;
        }

        /// <summary>
        /// Reads the text content from file.
        /// </summary>
        /// <param name="filename">Name of the file to read.</param>
        /// <returns>Text content from file.</returns>
        public static string ReadFile(string filename) {
            StreamReader sr = null;
            string fileContents = String.Empty;

            try {
                sr = File.OpenText(filename);
                fileContents = sr.ReadToEnd();
            } finally {
                if (sr != null) {
                    sr.Close();
                }
            }

            return fileContents;
        }

        /// <summary>
        /// Concatenates all items in the list of paths (file, directory)
        /// and optionally creates it if not exists.
        /// </summary>
        /// <param name="createIfNotExists">
        /// If specified parameter is true, then creates directory if
        /// not exists otherwise nothing performs.
        /// </param>
        /// <param name="pathElements">Files and directories to contatenate.</param>
        /// <returns>Concatenated path</returns>
        public static string MakePath(bool createIfNotExists, params string[] pathElements) {
            if (pathElements == null || pathElements.Length == 0) {
                throw new ArgumentException(Infrastructures.ErrorPathListShouldNotBeEmpty, "pathElements");
            }

            string result = string.Empty;
            foreach (string item in pathElements) {
                // An element that is an absolute path discards everything combined before it.
                result = Path.Combine(result, item);
            }

            // Every element is treated as a directory; a trailing file name would be created as a
            // folder.
            if (createIfNotExists && !Directory.Exists(result))
                Directory.CreateDirectory(result);
            return result;
        }
        #endregion
    }
}
