/*
 * Base for list buttons: it finds its list among its parents when none is assigned, and reports
 * clicks to that list as the new selection.
 */
using BrivoRo.Animo.Unity.UI;

public abstract class InfoPanelListButton : AnimoButtonElement
{
    public InfoPanelList List;

    public abstract bool ShouldShow { get; }

    protected override void Reset()
    {
        base.Reset();
        if (!List)
            List = GetComponentInParent<InfoPanelList>();
    }

    protected override void Awake()
    {
        base.Awake();
        if (!List)
            List = GetComponentInParent<InfoPanelList>();
    }

    protected override void OnButtonClick()
    {
        List.OnButtonClick(this);
    }
}
