/*
 * Photo booth views: the status view, one of three panels, or None.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public enum PhotoBoothStates
    {
        None,
        Status,
        NaturePanel,
        CosmeticsPanel,
        ProgressPanel
    }
}
