// Stand-in for the Windows account picker (the object picker dialog, its wrapper
// ObjectPickerWrapper and its DS_SELECTION result; see README): a plain dialog listing the
// accounts of the TFS stand-in's store: the users of each server and, when groups are allowed,
// the Windows groups of its domain. An account with a distinguished name comes back with an
// LDAP path and its common name, one without with a WinNT path and its account name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.StandIn;

public struct DS_SELECTION
{
    public string pwzName;
    public string pwzADsPath;
}

public static class ObjectPickerWrapper
{
    /// <summary>
    /// Shows the picker and returns the picked accounts; count is 0 and selections empty when
    /// the user cancels.
    /// </summary>
    /// <param name="serverName">the server of the store whose accounts are listed; null lists every server's</param>
    public static void GetSelectedAccounts(IntPtr hWnd, string serverName, bool multiSelect, bool allowGroups,
        out int count, out DS_SELECTION[] selections)
    {
        List<DS_SELECTION> accounts = new List<DS_SELECTION>();
        List<string> labels = new List<string>();
        foreach (string name in serverName == null ? ServerStore.ServerNames() : new string[] { serverName })
        {
            ServerStore store = ServerStore.Open(name);
            foreach (UserData user in store.LoadServer().Users)
                Add(accounts, labels, user.Domain, user.AccountName, user.DisplayName, user.DistinguishedName);
            if (!allowGroups) continue;
            foreach (GroupData group in store.Load<SecurityData>(SecurityData.FileName).Groups)
                if (group.Type == IdentityType.WindowsGroup)
                    Add(accounts, labels, group.Domain, group.Name, group.Name, group.DistinguishedName);
        }

        selections = new DS_SELECTION[0];
        using (AccountPicker picker = new AccountPicker(labels.ToArray(), multiSelect, allowGroups))
        {
            Control owner = hWnd == IntPtr.Zero ? null : Control.FromHandle(hWnd);
            if (picker.ShowDialog(owner) == DialogResult.OK)
            {
                selections = new DS_SELECTION[picker.Picked.Count];
                for (int i = 0; i < selections.Length; i++) selections[i] = accounts[picker.Picked[i]];
            }
        }
        count = selections.Length;
    }

    private static void Add(List<DS_SELECTION> accounts, List<string> labels, string domain, string account, string displayName, string distinguishedName)
    {
        string label = displayName + " (" + domain + "\\" + account + ")";
        if (labels.Contains(label)) return;
        labels.Add(label);
        DS_SELECTION selection = new DS_SELECTION();
        selection.pwzName = string.IsNullOrEmpty(distinguishedName) ? account : displayName;
        selection.pwzADsPath = string.IsNullOrEmpty(distinguishedName)
            ? "WinNT://" + domain + "/" + account
            : "LDAP://" + domain + "/" + distinguishedName;
        accounts.Add(selection);
    }

    /// <summary>The dialog: a list of the accounts, OK and Cancel.</summary>
    private sealed class AccountPicker : Form
    {
        private readonly ListBox m_Accounts = new ListBox();
        public readonly List<int> Picked = new List<int>();

        public AccountPicker(string[] labels, bool multiSelect, bool allowGroups)
        {
            Text = allowGroups ? "Select Users or Groups" : "Select Users";
            ClientSize = new Size(360, 280);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            m_Accounts.Name = "accountList";
            m_Accounts.SelectionMode = multiSelect ? SelectionMode.MultiExtended : SelectionMode.One;
            m_Accounts.SetBounds(12, 12, 336, 220);
            m_Accounts.Items.AddRange(labels);

            Button ok = new Button { Name = "okButton", Text = "OK" };
            ok.SetBounds(192, 244, 75, 23);
            ok.Click += delegate
            {
                foreach (int index in m_Accounts.SelectedIndices) Picked.Add(index);
                DialogResult = DialogResult.OK;
            };
            Button cancel = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(273, 244, 75, 23);

            Controls.AddRange(new Control[] { m_Accounts, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
