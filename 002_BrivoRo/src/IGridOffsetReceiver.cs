/// <summary>
/// Receives the enter and exit of a GridOffsetSMB state on its animator's object.
/// </summary>
public interface IGridOffsetReceiver
{
    void EnterSMB(GridOffsetSMB smb);
    void ExitSMB(GridOffsetSMB smb);
}
