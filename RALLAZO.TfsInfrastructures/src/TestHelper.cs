/*
 * Runs MSTest against a build's drop output, publishes the results to a team project and keeps
 * what it learned from the results file so work items can later be tied to individual tests.
 * TestRun waits for the build's drop folder and copies it to a temp working directory. It then
 * runs mstest.exe, retrying until publishing succeeds, and parses the single .trx file into
 * m_TestRunList. CreateWorkItem and GetTestResultId only read that map, so they work only for run
 * ids that a TestRun call on the same instance returned. The static CreateManualTestTextFile
 * overloads write a manual test file from an XML template.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Xml;
using System.Globalization;

namespace RALLAZO.TfsInfrastructures
{
	public sealed class TestHelper
	{
		/// <summary>
		/// Keys of the per-test dictionaries held in m_TestRunList; TEST_RESULT_ID is only present
		/// for tests that the .trx file also lists in a UnitTestResult.
		/// </summary>
		private const string TEST_NAME = "TestName";
		private const string TEST_ID = "TestId";
		private const string TEST_RESULT_ID = "TestResultId";

		#region Constructor

		/// <summary>
		/// Rejects a null or empty server URI or project name; the user name and password are kept
		/// as given and passed to BuildHelper on each call.
		/// </summary>
		public TestHelper(string teamFoundationServerUri, string teamProjectName, string userName, string password)
		{
			if (string.IsNullOrEmpty(teamFoundationServerUri))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "teamFoundationServerUri");
			}
			if (string.IsNullOrEmpty(teamProjectName))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "teamProjectName");
			}

			this.m_TestRunList = new Dictionary<Guid, Dictionary<string, Dictionary<string, string>>>();

			this.m_TeamFoundationServerUri = teamFoundationServerUri;
			this.m_TeamProjectName = teamProjectName;
			this.m_UserName = userName;
			this.m_Password = password;
		}

		#endregion Constructor

		#region Public Methods

		/// <summary>
		/// Every argument is checked before any server or file work starts. testBinary must carry
		/// an extension, and the run config and test files must already exist. Returns the run id
		/// read from the .trx file.
		/// </summary>
		public Guid TestRun(string testBinary, string runConfigFile, Collection<string> testMethodFullNameList, string buildUri, string buildFlavor, string buildPlatform, string testFile)
		{
			if (string.IsNullOrEmpty(testBinary))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "testBinary");
			}
			if (string.IsNullOrEmpty(runConfigFile))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "runConfigFile");
			}
			if (!File.Exists(runConfigFile))
			{
				throw new FileNotFoundException("Cannot find run configuration file at path: " + runConfigFile);
			}
			if (string.IsNullOrEmpty(Path.GetExtension(testBinary)))
			{
				throw new ArgumentException("Argument must be a file name with an extension.", "testBinary");
			}
			if (testMethodFullNameList == null)
			{
				throw new ArgumentNullException("testMethodFullNameList");
			}
			if (string.IsNullOrEmpty(buildUri))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "buildUri");
			}
			if (string.IsNullOrEmpty(buildFlavor))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "buildFlavor");
			}
			if (string.IsNullOrEmpty(buildPlatform))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "buildPlatform");
			}
			if (string.IsNullOrEmpty(testFile))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "testFile");
			}
			if (!File.Exists(testFile))
			{
				throw new TestHelperException("Cannot find test file at path: " + testFile);
			}

			// Polls every 500 ms until the drop location starts with a backslash, as a share path
			// such as \\server\drops\Build_1 does. The first retry prints the value received and
			// later ones print only a dot.
			string dropLocation = BuildHelper.GetDropLocation(m_TeamFoundationServerUri, buildUri, m_UserName, m_Password);
			bool dropLocationNotFound = false;
			while (!dropLocation.StartsWith(@"\"))
			{
				if (!dropLocationNotFound)
				{
					Console.Write(string.Format(CultureInfo.InvariantCulture, "Got from DropLocation:{0}. Trying again.", dropLocation));
					dropLocationNotFound = true;
				}
				else
				{
					Console.Write(".");
				}
				System.Threading.Thread.Sleep(500);
				dropLocation = BuildHelper.GetDropLocation(m_TeamFoundationServerUri, buildUri, m_UserName, m_Password);
			}
			Console.WriteLine("");

			#region Updating drop location

			// Appends the platform folder unless it is "Any CPU" in any casing, then the flavor.
			// With x86 and Release, \\server\drops\Build_1 becomes
			// \\server\drops\Build_1\x86\Release; with Any CPU it becomes
			// \\server\drops\Build_1\Release.
			if (!buildPlatform.Equals("Any CPU", StringComparison.CurrentCultureIgnoreCase))
				dropLocation = Path.Combine(dropLocation, buildPlatform);
			dropLocation = Path.Combine(dropLocation, buildFlavor);

			#endregion

			// Waits in 500 ms steps for the combined folder to appear; the path is not recomputed
			// while waiting.
			bool notExists = false;
			while (!Directory.Exists(dropLocation))
			{
				if (!notExists)
				{
					Console.Write(string.Format(CultureInfo.InvariantCulture, "Drop Location:{0} still not found, waiting 500ms", dropLocation));
					notExists = true;
				}
				else
				{
					Console.Write(".");
				}
				System.Threading.Thread.Sleep(500);
			}
			Console.WriteLine("");

			string buildNumber = BuildHelper.GetBuildNumber(m_TeamFoundationServerUri, buildUri, m_UserName, m_Password);
			// The working folder is the temp directory plus the build number. It is emptied if it
			// already exists, so files from an earlier run do not mix in.
			string workingDirectory = Path.Combine(Path.GetTempPath(), buildNumber);
			if (Directory.Exists(workingDirectory))
			{
				Infrastructures.FileSystemHelper.DeleteFolderContent(workingDirectory);
			}
			else
			{
				Directory.CreateDirectory(workingDirectory);
			}

			Infrastructures.FileSystemHelper.CopyFolderContent(dropLocation, workingDirectory);

			// File.Copy is called without overwrite, so a drop that already holds a file with the
			// run config or test file name makes this throw IOException.
			File.Copy(runConfigFile, Path.Combine(workingDirectory, Path.GetFileName(runConfigFile)));
			File.Copy(testFile, Path.Combine(workingDirectory, Path.GetFileName(testFile)));

			string test = "";
			// Adds one /test switch per method name: two names A.B and A.C give ' /test:"A.B"
			// /test:"A.C"', and an empty list adds nothing.
			foreach (string methodFullName in testMethodFullNameList)
			{
				test += string.Format(CultureInfo.InvariantCulture, " /test:\"{0}\"", EscapeArgument(methodFullName));
			}

			// The run config is named by file name only because it was copied into the working
			// folder, which RunTests passes as the working directory for mstest.exe.
			string args = string.Format(CultureInfo.InvariantCulture, "/runconfig:\"{0}\" /testcontainer:\"{1}\" /unique{2} /publish:\"{3}\" /teamproject:\"{4}\" /publishbuild:\"{5}\" /flavor:\"{6}\" /platform:\"{7}\"", EscapeArgument(Path.GetFileName(runConfigFile)), EscapeArgument(testBinary), test, EscapeArgument(this.m_TeamFoundationServerUri), EscapeArgument(this.m_TeamProjectName), EscapeArgument(buildNumber), EscapeArgument(buildFlavor), EscapeArgument(buildPlatform));

			//run mstest.exe
			string result = null;
			// Runs mstest.exe at most five times and stops at the first output containing the
			// publish success text. After each failed run the TestResults folder is removed, so
			// the next attempt starts without the earlier results.
			for (int i = 0; i < 5; i++)
			{
				result = RunTests(workingDirectory, args);
				if (result.Contains("Publish completed successfully"))
					break;

				//sometimes mstest cannot publish the results because of an invalid trx file
				string trxFolder = Path.Combine(workingDirectory, "TestResults");
				if (Directory.Exists(trxFolder))
				{
					Infrastructures.FileSystemHelper.DeleteFolderContent(trxFolder);
					Directory.Delete(trxFolder);
				}
			}

			// After five failed attempts the exception carries the full command line and the last
			// output.
			if (!result.Contains("Publish completed successfully"))
			{
				throw new TestHelperException("Mstest command failed to publish the test results." + "\n\n" +
									"Mstest command:" + "\n" +
									"mstest.exe " + args + "\n\n" +
									"Output of mstest command:" + "\n" +
									"================================================================================" + "\n" +
									result + "\n" +
									"================================================================================" + "\n");
			}

			// Exactly one .trx file must exist anywhere under the working folder; none or several
			// throw, again with the command and output.
			string[] trxFiles = Directory.GetFiles(workingDirectory, "*.trx", SearchOption.AllDirectories);

			if (trxFiles.Length != 1)
			{
				throw new TestHelperException("Number of .trx file after running mstest command is not the expected." + "\n\n" +
									"Mstest command:" + "\n" +
									"mstest.exe " + args + "\n\n" +
									"Output of mstest command:" + "\n" +
									"================================================================================" + "\n" +
									result + "\n" +
									"================================================================================" + "\n");
			}

			Guid testRunGuid = ProcessTrxFile(trxFiles[0]);

			// The working folder is removed only after ProcessTrxFile has read the .trx from it.
			Infrastructures.FileSystemHelper.DeleteFolderContent(workingDirectory);
			Directory.Delete(workingDirectory);

			return testRunGuid;
		}

		/// <summary>
		/// Looks up the test by run id and full method name, as built in ProcessTrxFile. It fills
		/// Title, Test Name, Test Id and Test Path, creates the work item of the given type, links
		/// it to the test's execution id and saves it, then returns the new Id. A test with no
		/// matched result has no TestResultId, so the link step throws KeyNotFoundException before
		/// Save is reached.
		/// </summary>
		public int CreateWorkItem(Guid testRunGuid, string testMethodFullName, string type)
		{
			if (string.IsNullOrEmpty(testMethodFullName))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "testMethodFullName");
			}
			if (string.IsNullOrEmpty(type))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "type");
			}

			if (!m_TestRunList.ContainsKey(testRunGuid))
			{
				throw new TestHelperException("Cannot find test run with Id: " + testRunGuid.ToString());
			}

			Dictionary<string, Dictionary<string, string>> testRun = m_TestRunList[testRunGuid];

			if (!testRun.ContainsKey(testMethodFullName))
			{
				throw new TestHelperException("Cannot find in test run the test method with name: " + testMethodFullName);
			}

			Dictionary<string, string> testResult = testRun[testMethodFullName];

			Dictionary<string, string> fields = new Dictionary<string, string>();

			fields["Title"] = string.Format(CultureInfo.InvariantCulture, "{0}: {1} created for the test", testResult[TEST_NAME], type);
			fields["Test Name"] = testResult[TEST_NAME];
			fields["Test Id"] = testResult[TEST_ID];
			fields["Test Path"] = testMethodFullName;

			Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem = WorkItemHelper.CreateWorkItem(m_TeamFoundationServerUri, m_TeamProjectName, type, fields, false);

			WorkItemHelper.AddTestResultLink(workItem, testResult[TEST_RESULT_ID], string.Empty);
			WorkItemHelper.Save(workItem);

			return workItem.Id;
		}

		/// <summary>
		/// Returns the execution id stored for the test. An unknown run or method throws
		/// TestHelperException, and a test without a matched result throws KeyNotFoundException.
		/// </summary>
		public string GetTestResultId(Guid testRunGuid, string testMethodFullName)
		{
			if (string.IsNullOrEmpty(testMethodFullName))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "testMethodFullName");
			}

			if (!m_TestRunList.ContainsKey(testRunGuid))
			{
				throw new TestHelperException("Test Run cannot be found. Test Run Guid: " + testRunGuid.ToString());
			}
			Dictionary<string, Dictionary<string, string>> testRun = m_TestRunList[testRunGuid];

			if (!testRun.ContainsKey(testMethodFullName))
			{
				throw new TestHelperException("Test cannot be found in the specified run. Test Run Guid: " + testRunGuid + " Test Method Name: " + testMethodFullName);
			}

			Dictionary<string, string> test = testRun[testMethodFullName];

			return test[TEST_RESULT_ID];
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Escapes embedded double quotes for the quoted mstest switches, so a"b becomes a\"b; null
		/// or empty is returned unchanged.
		/// </summary>
		private static string EscapeArgument(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			return value.Replace("\"", "\\\"");
		}

		private static string RunTests(string workingDirectory, string args)
		{
			if (string.IsNullOrEmpty(workingDirectory))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "workingDirectory");
			}
			if (string.IsNullOrEmpty(args))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "args");
			}

			// mstest.exe is taken from the folder returned by GetVSInstallPath; TestRun treats the
			// returned string as mstest's output and searches it for the publish success text.
			string mstestPath = Path.Combine(Infrastructures.RemoteExecute.GetVSInstallPath(), "mstest.exe");

			return Infrastructures.RemoteExecute.ExecuteUtility(mstestPath, args, workingDirectory);
		}

		/// <summary>
		/// Fills m_TestRunList in two passes. The first stores the test definitions keyed by full
		/// method name. The second reads the UnitTestResult elements, each attaching its execution
		/// id to the test whose TestId matches ignoring case.
		/// </summary>
		private Guid ProcessTrxFile(string file)
		{
			if (string.IsNullOrEmpty(file))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "file");
			}

			XmlDocument xDoc = new XmlDocument();
			// With no resolver, the document loads without fetching any external resource it
			// references.
			xDoc.XmlResolver = null;
			xDoc.Load(file);

			Guid testRunId = new Guid(xDoc.SelectSingleNode("Tests/TestRun/id").InnerText);
			// Dictionary.Add throws ArgumentException if this run id is already stored, as happens
			// when the same .trx is processed twice on one instance.
			this.m_TestRunList.Add(testRunId, new Dictionary<string, Dictionary<string, string>>());

			XmlNodeList testList = xDoc.SelectNodes("Tests/TestRun/tests/value");
			foreach (XmlNode node in testList)
			{
				XmlNode testMethodNode = node.SelectSingleNode("testMethod");
				string className = testMethodNode.SelectSingleNode("className").InnerText;
				string testName = testMethodNode.SelectSingleNode("name").InnerText;
				// Only the part of className before the first comma is kept, so "Ns.MathTests,
				// MathTests" with test Add gives "Ns.MathTests.Add". Two tests with the same full
				// name make the Add below throw.
				string testMethodFullName = className.Split(',')[0] + "." + testName;
				string testId = node.SelectSingleNode("id").SelectSingleNode("id").InnerText;

				Dictionary<string, string> test = new Dictionary<string, string>();
				test.Add(TEST_ID, testId);
				test.Add(TEST_NAME, testName);

				this.m_TestRunList[testRunId].Add(testMethodFullName, test);
			}

			XmlNodeList testResultList = xDoc.SelectNodes("Tests/UnitTestResult");
			foreach (XmlNode node in testResultList)
			{
				XmlNode nodeId = node.SelectSingleNode("id");
				// The result's runId must already be a run in the map, otherwise the indexer
				// throws KeyNotFoundException; a result whose testId matches no test is ignored.
				Guid testRun = new Guid(nodeId.SelectSingleNode("runId").InnerText);
				string testId = nodeId.SelectSingleNode("testId").SelectSingleNode("id").InnerText;
				string executionId = nodeId.SelectSingleNode("executionId").SelectSingleNode("id").InnerText;

				foreach (string testName in m_TestRunList[testRun].Keys)
				{
					if (m_TestRunList[testRun][testName][TEST_ID].Equals(testId, StringComparison.CurrentCultureIgnoreCase))
					{
						m_TestRunList[testRun][testName].Add(TEST_RESULT_ID, executionId);
						break;
					}
				}
			}

			return testRunId;
		}

		#endregion Private Methods

		#region Private Fields

		private Dictionary<Guid, Dictionary<string, Dictionary<string, string>>> m_TestRunList;
		private string m_TeamFoundationServerUri;
		private string m_TeamProjectName;
		private string m_UserName;
		private string m_Password;

		#endregion Private Fields

		#region Public Static Methods

		/// <summary>
		/// Fills the template's ManualTest element with the text, a fresh GUID as id, the name, and
		/// the file name as storage. It then saves the XML to that same file name, replacing any
		/// file there.
		/// </summary>
		public static void CreateManualTestTextFile(string name, string fileName, string content)
		{
			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(TfsInfrastructures.ManualTestTextTemplate);

			XmlNode manualTest = xDoc.DocumentElement.SelectSingleNode("ManualTest");

			//update the <bodyText> node
			XmlNode node = manualTest.SelectSingleNode("bodyText");
			node.InnerText = content;

			//update the <id> node
			node = manualTest.SelectSingleNode("id/id");
			node.InnerText = Guid.NewGuid().ToString();

			//update the <name> node
			node = manualTest.SelectSingleNode("name");
			node.InnerText = name;

			//update the <storage> node
			node = manualTest.SelectSingleNode("storage");
			node.InnerText = fileName;

			//save the file
			xDoc.Save(fileName);
		}

		/// <summary>
		/// Reads the file's text and rewrites the same file as a manual test wrapping that text; an
		/// empty file is left untouched, and File.OpenText throws if the file does not exist.
		/// </summary>
		public static void CreateManualTestTextFile(string name, string fileName)
		{
			string content = null;

			using (StreamReader reader = File.OpenText(fileName))
			{
				content = reader.ReadToEnd();
				reader.Close();
			}

			if (string.IsNullOrEmpty(content)) return;

			CreateManualTestTextFile(name, fileName, content);
		}

		#endregion Public Static Methods
	}
}
