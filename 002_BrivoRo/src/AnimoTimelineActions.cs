/// <summary>
/// Actions a timeline can request, with None meaning no action.
/// </summary>
public enum AnimoTimelineActions
{
    None,
    DeactivateTimeline,
    GoToTitle,
    GoToCredits,
    Tutorial_WaitForAnimoPlacement,
    Tutorial_DisableImogenStateForce,
    Tutorial_ActivateAnimo
}
