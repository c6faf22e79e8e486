using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Extensibility;
using RALLAZO.TfsOutlookAddin;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace RALLAZO.Tests.AddIn
{
    /// <summary>
    /// The add-in as the start program joins it, for the add-in's job tests: a temporary copy of the
    /// seed store (TFS_STORE), a temporary application data folder (XDG_CONFIG_HOME under Mono) with
    /// the given mapping file, if any, the stand-in Outlook, and Connect loaded by Start.
    /// </summary>
    public sealed class AddInHarness : IDisposable
    {
        readonly string m_ConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        public readonly string Root = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));
        public readonly Outlook.Application Outlook = new Outlook.Application();
        public Connect Connect { get; private set; }

        public AddInHarness(Mapping mapping)
        {
            TfsInfrastructures.SeedStoreTest.UseSeed(Store);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "appdata"));
            // Manager keeps its work item helper for the same server and project; drop one made on another test's store.
            typeof(Manager).GetField("m_WIHelper", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            if (mapping != null)
                using (Stream file = File.Create(MappingFile))
                    new XmlSerializer(typeof(Mapping)).Serialize(file, mapping);
        }

        public string Store { get { return Path.Combine(Root, "store"); } }

        public static string MappingFile { get { return Manager.GetApplicationPath() + "TfsOutlookAddin.config"; } }

        /// <summary>A mapping file's content: the items, the first of them current.</summary>
        public static Mapping Mapped(params MappedItem[] items)
        {
            Mapping mapping = new Mapping();
            foreach (MappedItem item in items)
                mapping.MappedItems.Add(item);
            mapping.CurrentProject = items[0];
            return mapping;
        }

        /// <summary>Loads a new Connect as Outlook does; a loaded one is unloaded first.</summary>
        public AddInHarness Start()
        {
            Array custom = new object[0];
            if (Connect != null)
            {
                Connect.OnBeginShutdown(ref custom);
                Connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            }
            Connect = new Connect();
            Outlook.AddIn = Connect;
            Connect.OnConnection(Outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            return this;
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            Outlook.ActiveExplorer().Dispose();
            // Nor leave one made on this store to a test that does not drop it.
            typeof(Manager).GetField("m_WIHelper", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_ConfigHome);
            Directory.Delete(Root, true);
        }

        /// <summary>The shown items of the explorer's TFS bar.</summary>
        public IEnumerable<ToolStripItem> BarItems()
        {
            ToolStrip bar = Controls<ToolStrip>(Outlook.ActiveExplorer()).Single(s => s.Name == "RALLAZO TFS");
            return bar.Items.Cast<ToolStripItem>().Where(i => i.Available && !(i is ToolStripSeparator));
        }

        public ToolStripItem Bar(string caption)
        {
            return BarItems().Single(i => i.Text == caption);
        }

        /// <summary>Clicks the bar's button with this caption and gives the items of the menu it shows.</summary>
        public List<ToolStripItem> DropDown(string caption)
        {
            foreach (ContextMenuStrip shown in Menus().ToList())
                shown.Close();
            Bar(caption).PerformClick();
            return Menus().Single().Items.Cast<ToolStripItem>().ToList();
        }

        IEnumerable<ContextMenuStrip> Menus()
        {
            return typeof(Connect).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(f => f.GetValue(Connect) as ContextMenuStrip).Where(m => m != null && m.Visible);
        }

        /// <summary>The controls of this type in the window, at any depth.</summary>
        public static IEnumerable<T> Controls<T>(Control window) where T : Control
        {
            foreach (Control control in window.Controls)
            {
                if (control is T)
                    yield return (T)control;
                foreach (T inner in Controls<T>(control))
                    yield return inner;
            }
        }

        /// <summary>The tool strip item of the window with this name (a mail window's ribbon control, a tool).</summary>
        public static ToolStripItem Item(Control window, string name)
        {
            return Controls<ToolStrip>(window).Select(s => s.Items[name]).Single(i => i != null);
        }

        /// <summary>The items of a drop-down as it drops down, and their texts ("-" for a separator).</summary>
        public static ToolStripItem[] MenuItems(ToolStripItem menu, out string[] texts)
        {
            ToolStripDropDownItem dropDown = (ToolStripDropDownItem)menu;
            dropDown.ShowDropDown();
            ToolStripItem[] items = dropDown.DropDownItems.Cast<ToolStripItem>().ToArray();
            dropDown.HideDropDown();
            texts = items.Select(i => i is ToolStripSeparator ? "-" : i.Text).ToArray();
            return items;
        }

        /// <summary>The control of the window with this name.</summary>
        public static T Find<T>(Control window, string name) where T : Control
        {
            return (T)window.Controls.Find(name, true).Single();
        }

        public static T Open<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Single();
        }

        /// <summary>
        /// Runs the action (which shows a modal window) and gives that window to handle as soon as
        /// it is up; a failure in handle cancels the window and is thrown after the action.
        /// </summary>
        public static void Drive<T>(Action action, Action<T> handle) where T : Form
        {
            bool handled = false;
            Exception failure = null;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    T window = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Modal && f.Visible);
                    if (window == null)
                        return;
                    timer.Stop();
                    handled = true;
                    try
                    {
                        handle(window);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                        window.DialogResult = DialogResult.Cancel;
                    }
                };
                timer.Start();
                action();
            }
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
            Assert.True(handled, typeof(T).Name + " did not come up");
        }
    }
}
