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
            string mark = Guid.NewGuid().ToString("N");
            LogHelper.Log("warning " + mark, Severity.warning);
            LogHelper.Log("information " + mark);
            LogHelper.Log(new InvalidOperationException("error " + mark), " in test");

            string text;
            using (FileStream fs = new FileStream(ConfigurationManager.AppSettings["logFileName"], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                text = new StreamReader(fs).ReadToEnd();
            Assert.True(LogHelper.LoggingEnabled);
            Assert.Contains("warning " + mark + ": ", text);
            Assert.Contains("error " + mark + " in test: ", text);
            Assert.DoesNotContain("information " + mark, text);
        }
    }
}
