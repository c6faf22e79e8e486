using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Extensibility;
using RALLAZO.TfsOutlookAddin;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace RALLAZO.Tests.AddIn
{
    /// <summary>
    /// Connect as the start program joins it: the stand-in Outlook with its sample mails, Connect
    /// loaded through OnConnection, a mapping file (tfsserver\Alpha, Task) in a temporary
    /// application data folder (XDG_CONFIG_HOME under Mono) and a temporary copy of the seed store.
    /// </summary>
    [Collection("TfsStore")]
    public class ConnectTests : IDisposable
    {
        static readonly string[] BarCaptions = { "New Task", "New, Empty Task", "New WI", "", "Locate", "Queries", @"tfsserver\Alpha", "Configuration", "About" };
        readonly string m_Root;
        readonly string m_ConfigHome;
        readonly Outlook.Application m_Outlook;
        readonly Connect m_Connect;

        public ConnectTests()
        {
            m_Root = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Seed"), Path.Combine(m_Root, "store"));
            Environment.SetEnvironmentVariable("TFS_STORE", Path.Combine(m_Root, "store"));
            m_ConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_Root, "appdata"));
            MappedItem task = new MappedItem("tfsserver", "Alpha", "Task") { SubjectMapping = "Title", BodyMapping = "Description" };
            Mapping mapping = new Mapping();
            mapping.MappedItems.Add(task);
            mapping.CurrentProject = task;
            using (Stream file = File.Create(Manager.GetApplicationPath() + "TfsOutlookAddin.config"))
                new XmlSerializer(typeof(Mapping)).Serialize(file, mapping);

            m_Outlook = new Outlook.Application();
            m_Connect = new Connect();
            m_Outlook.AddIn = m_Connect;
            Array custom = new object[0];
            m_Connect.OnConnection(m_Outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom);
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            m_Outlook.ActiveExplorer().Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_ConfigHome);
            Directory.Delete(m_Root, true);
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        static IEnumerable<ToolStrip> Strips(Control window)
        {
            foreach (Control control in window.Controls)
            {
                if (control is ToolStrip)
                    yield return (ToolStrip)control;
                foreach (ToolStrip inner in Strips(control))
                    yield return inner;
            }
        }

        /// <summary>The shown controls of the explorer's TFS bar.</summary>
        List<ToolStripItem> Bar()
        {
            ToolStrip bar = Strips(m_Outlook.ActiveExplorer()).Single(s => s.Name == "RALLAZO TFS");
            return bar.Items.Cast<ToolStripItem>().Where(i => i.Available && !(i is ToolStripSeparator)).ToList();
        }

        /// <summary>A ribbon control of a mail window, by its id.</summary>
        static ToolStripItem Ribbon(Form window, string id)
        {
            return Strips(window).Select(s => s.Items[id]).Single(i => i != null);
        }

        /// <summary>The items of a ribbon menu as it drops down; "-" for a separator.</summary>
        static string[] Menu(Form window, string id)
        {
            ToolStripDropDownItem menu = (ToolStripDropDownItem)Ribbon(window, id);
            menu.ShowDropDown();
            string[] items = menu.DropDownItems.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text).ToArray();
            menu.HideDropDown();
            return items;
        }

        /// <summary>Runs the action and closes the modal window it opens; gives that window's title.</summary>
        static string CloseDialog(Action action)
        {
            string title = null;
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (dialog != null)
                    {
                        title = dialog.Text;
                        dialog.Close();
                    }
                };
                timer.Start();
                action();
            }
            return title;
        }

        [Fact]
        public void LoadBuildsTheTfsBarWithTheMappingsCaptionsAndAReloadReplacesIt()
        {
            Assert.Equal(BarCaptions, Bar().Select(i => i.Text));

            Array custom = new object[0];
            m_Connect.OnBeginShutdown(ref custom);
            m_Connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            new Connect().OnConnection(m_Outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            Assert.Equal(BarCaptions, Bar().Select(i => i.Text));
        }

        [Fact]
        public void AboutOnTheBarOpensTheAboutBox()
        {
            Assert.Equal("About Team Foundation Server", CloseDialog(Bar().Last().PerformClick));
        }

        [Fact]
        public void MailWindowsRibbonShowsTheCallbacksLabelsAndMenusAndFollowsAProjectChange()
        {
            ((Outlook.MailItem)m_Outlook.ActiveExplorer().Selection[1]).Display(false);
            Form read = m_Outlook.ActiveInspector();
            ((Outlook.MailItem)m_Outlook.CreateItem(Outlook.OlItemType.olMailItem)).Display(false);
            Form compose = m_Outlook.ActiveInspector();
            foreach (Form window in new[] { read, compose })
            {
                Assert.Equal("New Task", Ribbon(window, "New").Text);
                Assert.Equal("New, Empty Task", Ribbon(window, "NewEmpty").Text);
                Assert.Equal(@"tfsserver\Alpha", Ribbon(window, "Projects").Text);
            }
            Assert.Equal(new[] { "All Work Items", "Active Bugs", "-", "My Work Items" }, Menu(read, "Queries"));
            Assert.Equal(new[] { @"tfsserver\Alpha\Task", @"tfsserver\Alpha\Task (Empty)" }, Menu(compose, "NewWI"));
            Assert.Equal("About Team Foundation Server", CloseDialog(Ribbon(compose, "About").PerformClick));

            m_Connect.ChangeProject(Manager.CurrentItem, new MappedItem("tfsserver", "Beta", "Bug"));
            Assert.Equal("New Bug", Ribbon(read, "New").Text);
            Assert.Equal(@"tfsserver\Beta", Ribbon(compose, "Projects").Text);
        }
    }
}
