// Stand-in for Microsoft.TeamFoundation.ArtifactId and LinkingUtilities (see README): the parts of
// an artifact's URI, vstfs:///{Tool}/{ArtifactType}/{ToolSpecificId}, that external links name.
using System;

namespace Microsoft.TeamFoundation
{
    public class ArtifactId
    {
        public string Tool;
        public string ArtifactType;
        public string ToolSpecificId;
    }

    public static class LinkingUtilities
    {
        /// <summary>The artifact's URI; the tool-specific id is escaped as a URI data string.</summary>
        public static string EncodeUri(ArtifactId artifactId)
        {
            if (artifactId == null) throw new ArgumentNullException("artifactId");
            if (string.IsNullOrEmpty(artifactId.Tool) || string.IsNullOrEmpty(artifactId.ArtifactType) || string.IsNullOrEmpty(artifactId.ToolSpecificId))
                throw new ArgumentException("An artifact id needs its tool, artifact type and tool-specific id.", "artifactId");
            return "vstfs:///" + artifactId.Tool + "/" + artifactId.ArtifactType + "/" + Uri.EscapeDataString(artifactId.ToolSpecificId);
        }
    }
}
