/*
 * Tests NetHelper.DownloadFile against an HttpListener on the loopback address, served from a
 * background thread, and also RemoteExecute's runs of local utilities and its Visual Studio
 * lookup.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RALLAZO.Infrastructures;
using Xunit;

namespace RALLAZO.Tests.Infrastructures
{
    public class NetAndProcessTests
    {
        [Fact]
        public void DownloadFileWritesTheServedFileAndKeepsTheTargetOnFailure()
        {
            // Binding a TcpListener to port 0 lets the system pick a free port, which is released
            // at once for the HttpListener to use.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Thread serve = new Thread(() =>
            {
                try
                {
                    // Exactly two requests are served, one for each download the test makes.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext ctx = server.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes("payload");
                        // Any other path gets a 404, which DownloadFile surfaces as the
                        // WebException asserted below.
                        if (ctx.Request.Url.AbsolutePath != "/file.txt") ctx.Response.StatusCode = 404;
                        else ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { } // the listener was closed early
            });
            serve.Start();
            string target = Path.GetTempFileName();
            try
            {
                NetHelper.DownloadFile("http://127.0.0.1:" + port + "/file.txt", target);
                Assert.Equal("payload", File.ReadAllText(target));
                Assert.Throws<WebException>(() => NetHelper.DownloadFile("http://127.0.0.1:" + port + "/missing", target));
                Assert.Equal("payload", File.ReadAllText(target));
            }
            finally
            {
                // Closing the listener ends a GetContext that is still waiting, so the thread
                // leaves through its catch and Join does not need the full five seconds.
                server.Close();
                serve.Join(5000);
                File.Delete(target);
            }
        }

        [Fact]
        public void ExecuteUtilityReturnsTheOutputOfALocalUtility()
        {
            string dir = Path.GetFullPath(Path.GetTempPath()).TrimEnd('/');
            // The output is returned as written, trailing newline included.
            Assert.Equal("hello world\n", RemoteExecute.ExecuteUtility("/bin/echo", "hello world", null));
            // The third argument is the working folder, and pwd -P prints it, so the expected
            // value is the temp path without its trailing slash.
            Assert.Equal(dir + "\n", RemoteExecute.ExecuteUtility("/bin/pwd", "-P", dir));
        }

        // Without Visual Studio 2005 (as on this machine) its install path is null.
        [Fact]
        public void VSInstallPathIsNullWithoutVisualStudio()
        {
            Assert.Null(RemoteExecute.GetVSInstallPath());
        }
    }
}
