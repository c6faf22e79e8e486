/*
 * Names the kinds of link that LinkDescription stores in its LinkType.
 */
namespace RALLAZO.TfsInterfaces
{
    #region Enumerations

    public enum ArtifactType
    {
        Hyperlink,
        External,
        RelatedItem,
        Test
    }

    #endregion
}
