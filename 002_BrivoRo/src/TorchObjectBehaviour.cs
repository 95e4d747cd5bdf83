/*
 * Torch view that copies the simulation torch's lit state and fire object into public fields each
 * frame, after the base update.
 */
using System;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Torch;

public class TorchObjectBehaviour : GridObjectBehaviour
{
    public bool IsLit;
    public FireObject Fire;
    public override Type SimulationType => typeof(TorchObject);
    public TorchObject Torch => (TorchObject)GridObject;

    protected override void Update()
    {
        base.Update();
        IsLit = Torch.IsLit;
        Fire = Torch.Fire;
    }
}
