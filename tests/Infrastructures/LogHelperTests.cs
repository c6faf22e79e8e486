/*
 * Checks LogHelper against its configuration. The first test relies on the test run's own
 * App.config. The second runs each scenario in a new AppDomain whose ConfigurationFile is a
 * generated app.config, so ConfigurationManager there sees that scenario's enableLogging and
 * logFileName, and LogHelper's static state starts anew. Data crosses into the domain through
 * SetData and GetData, because the callbacks are static and run on the other side.
 */
using System;
using System.Configuration;
using System.IO;
using RALLAZO.Infrastructures;
using Xunit;

namespace RALLAZO.Tests.Infrastructures
{
    public class LogHelperTests
    {
        // tests/App.config switches logging on at level 2 (warnings) into logFileName.
        [Fact]
        public void EntriesUpToTheConfiguredLevelGoToTheConfiguredFile()
        {
            // A fresh mark keeps entries left in the shared log file by earlier runs from
            // satisfying the asserts.
            string mark = Guid.NewGuid().ToString("N");
            LogHelper.Log("warning " + mark, Severity.warning);
            LogHelper.Log("information " + mark);
            LogHelper.Log(new InvalidOperationException("error " + mark), " in test");

            string text;
            // The file is opened with FileShare.ReadWrite so the read does not fail if LogHelper
            // still has it open for writing.
            using (FileStream fs = new FileStream(ConfigurationManager.AppSettings["logFileName"], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                text = new StreamReader(fs).ReadToEnd();
            Assert.True(LogHelper.LoggingEnabled);
            Assert.Contains("warning " + mark + ": ", text);
            Assert.Contains("error " + mark + " in test: ", text);
            Assert.DoesNotContain("information " + mark, text);
        }

        // Without a log file (the configured name is a folder at start or on StartNewLogging, or logging is
        // switched on later in code) Log writes nothing and throws nothing. Each case has its own domain.
        [Fact]
        public void LogWithoutALogFileWritesNothing()
        {
            string dir = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Here logFileName names the folder itself.
                RunWithSettings(dir, "true", dir, LogError);
                RunWithSettings(dir, "true", Path.Combine(dir, "a.log"), NewLoggingOntoAFolder);
                RunWithSettings(dir, "false", Path.Combine(dir, "b.log"), SwitchOnAndLogError);
                // Only a.log exists: the folder case and the switched-on case left no file behind.
                Assert.Equal(new[] { Path.Combine(dir, "a.log") }, Directory.GetFiles(dir, "*.log"));
                // The entries written before a.log was replaced by a folder went with the deleted
                // file, and the last StartNewLogging started a.log anew, so "after" is its first
                // entry.
                Assert.StartsWith("after: ", File.ReadAllText(Path.Combine(dir, "a.log")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static void RunWithSettings(string dir, string enableLogging, string logFileName, CrossAppDomainDelegate test)
        {
            string config = Path.Combine(dir, "app.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"enableLogging\" value=\"" + enableLogging
                + "\" /><add key=\"logFileName\" value=\"" + logFileName + "\" /></appSettings></configuration>");
            // ApplicationBase is the current one, so the new domain can load the test and library
            // assemblies.
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("LogHelperTests", null, setup);
            domain.SetData("logFileName", logFileName);
            // The domain is unloaded even when the callback throws.
            try { domain.DoCallBack(test); }
            finally { AppDomain.Unload(domain); }
        }

        private static void LogError()
        {
            LogHelper.Log("error", Severity.error);
        }

        private static void NewLoggingOntoAFolder()
        {
            string logFileName = (string)AppDomain.CurrentDomain.GetData("logFileName");
            LogError();
            File.Delete(logFileName);
            Directory.CreateDirectory(logFileName);
            LogHelper.StartNewLogging();
            LogError();
            Directory.Delete(logFileName);
            LogHelper.StartNewLogging();
            LogHelper.Log("after", Severity.error);
        }

        private static void SwitchOnAndLogError()
        {
            LogHelper.LoggingEnabled = true;
            LogError();
        }
    }
}
