using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using RALLAZO.Infrastructures;

namespace RALLAZO.Tests.TfsInfrastructures
{
    /// <summary>
    /// A temporary copy of the seed store (server "tfsserver": projects Alpha and Beta; users jdoe,
    /// asmith, bwhite; groups [Alpha]\Contributors = asmith + TFSSERVER\Developers, [Alpha]\Readers =
    /// bwhite, [Beta]\Contributors = bwhite, ...), named by TFS_STORE for the test's life.
    /// </summary>
    public abstract class SeedStoreTest : IDisposable
    {
        protected const string S = "tfsserver";
        protected readonly string m_Root = Path.Combine(Path.GetTempPath(), "seed-" + Guid.NewGuid().ToString("N"));

        protected SeedStoreTest()
        {
            UseSeed(m_Root);
        }

        public void Dispose()
        {
            Directory.Delete(m_Root, true);
        }

        /// <summary>Copies the seed store to the folder and names it by TFS_STORE.</summary>
        public static void UseSeed(string store)
        {
            FileSystemHelper.CopyFolderContent(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Seed"), store);
            Environment.SetEnvironmentVariable("TFS_STORE", store);
        }

        /// <summary>Values of the nodes an XPath selects in a file of the store's server.</summary>
        protected string[] StoreValues(string file, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(m_Root, S, file));
            return doc.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.Value ?? n.InnerText).ToArray();
        }

        /// <summary>
        /// Drives the next dialog that opens on this thread: a timer of its message loop finds the
        /// open form and runs act on it (which clicks a button). A failing act aborts the dialog.
        /// </summary>
        protected static void WhenShown(Action<Form> act)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Dispose();
                try { act(form); }
                catch { form.DialogResult = DialogResult.Abort; }
            };
            timer.Start();
        }

        protected static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        protected static void Click(Form form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }
    }
}
