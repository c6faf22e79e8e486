using System.Net;
using System.IO;

namespace RALLAZO.Infrastructures {
    public static class NetHelper {
        #region public
        /// <summary>
        /// Downloads the file from defined URL.
        /// </summary>
        /// <param name="fileUrl">File URL.</param>
        /// <param name="targetFile">The target file path on local machine.</param>
        public static void DownloadFile(string fileUrl, string targetFile) {
            // Uses the credentials of the current Windows user for servers that require
            // authentication.
            using (WebClient client = new WebClient()) {
                client.Credentials = CredentialCache.DefaultCredentials;
                byte[] data;
                // The whole file is held in memory before writing. The target is created or
                // truncated only after the download succeeds.
                data = client.DownloadData(fileUrl);

                using (FileStream fs = File.Create(targetFile)) {
                    fs.Write(data, 0, data.Length);
                }
            }
        }
        #endregion
    }
}
