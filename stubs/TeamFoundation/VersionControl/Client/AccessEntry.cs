// Stand-in for Microsoft.TeamFoundation.VersionControl.Client.AccessEntry (see README): the
// permissions of one identity on a version control item, which TeamProjectHelper copies into
// Permission lists. The stand-in has no version control, so nothing of it makes these.
namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class AccessEntry
    {
        public string[] Allow { get; set; }

        public string[] AllowInherited { get; set; }

        public string[] Deny { get; set; }

        public string[] DenyInherited { get; set; }
    }
}
