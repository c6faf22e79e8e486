// Stand-in for the Extensibility interop assembly (IDTExtensibility2, see README): the interface a
// COM add-in implements and the host calls as it loads and unloads the add-in.
using System;

namespace Extensibility
{
    /// <summary>How the host loads an add-in.</summary>
    public enum ext_ConnectMode
    {
        ext_cm_Startup = 1
    }

    /// <summary>Why the host unloads an add-in.</summary>
    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0
    }

    /// <summary>The add-in's side of loading and unloading, called by the host.</summary>
    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
