// Stand-in for the security and eventing data of a Team Foundation Server (see README): the file
// security.xml of a server's store, holding the Windows groups of its domain, its application
// groups with their members, the action ids of each kind of secured object, the access control
// entries and the event subscriptions.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.TeamFoundation.Server;

namespace Microsoft.TeamFoundation.StandIn
{
    [XmlRoot("Security")]
    public class SecurityData
    {
        public const string FileName = "security.xml";
        /// <summary>A new application group's SID is this prefix and NextGroupNumber.</summary>
        public const string GroupSidPrefix = "S-1-9-1551374245-";

        [XmlAttribute] public int NextGroupNumber = 1;
        [XmlAttribute] public int NextSubscriptionId = 1;

        [XmlArrayItem("Group")] public List<GroupData> Groups = new List<GroupData>();
        /// <summary>Action ids allowed on each kind of object: Namespace, Project, Node.</summary>
        [XmlArrayItem("Actions")] public List<ActionSetData> ActionSets = new List<ActionSetData>();
        [XmlArrayItem("Ace")] public List<AceData> Aces = new List<AceData>();
        [XmlArrayItem("Subscription")] public List<SubscriptionData> Subscriptions = new List<SubscriptionData>();

        public GroupData FindGroup(string sid)
        {
            return Groups.Find(g => string.Equals(g.Sid, sid, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A Windows group of the domain or an application group of the server or of a project.</summary>
    public class GroupData
    {
        [XmlAttribute] public string Sid;
        [XmlAttribute] public IdentityType Type = IdentityType.ApplicationGroup;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Description;
        /// <summary>Windows group: its domain. Application group: the project URI, empty for the server.</summary>
        [XmlAttribute] public string Domain;
        [XmlAttribute] public string DistinguishedName;
        /// <summary>The server's group of everyone; its members are every other application group.</summary>
        [XmlAttribute] public bool Everyone;
        [XmlElement("Member")] public List<string> Members = new List<string>();
    }

    public class ActionSetData
    {
        [XmlAttribute] public string Class;
        [XmlElement("Action")] public List<string> Ids = new List<string>();
    }

    /// <summary>One entry: $NAMESPACE, $PROJECT:{project URI} or a node URI; action; SID; deny.</summary>
    public class AceData
    {
        [XmlAttribute] public string Object;
        [XmlAttribute] public string Action;
        [XmlAttribute] public string Sid;
        [XmlAttribute] public bool Deny;
    }

    public class SubscriptionData
    {
        [XmlAttribute] public int Id;
        [XmlAttribute] public string Subscriber;
        [XmlAttribute] public string EventType;
        [XmlAttribute] public string Filter;
        [XmlAttribute] public string Address;
        [XmlAttribute] public DeliverySchedule Schedule;
        [XmlAttribute] public DeliveryType Type;
        [XmlAttribute] public string Classification;
    }
}
