namespace BrivoRo.Animo
{
    /// <summary>
    /// An object an actor can pick up. While held it belongs to the holder's grid but stands in no
    /// cell, and it moves with the holder.
    /// </summary>
    public abstract partial class HoldableObject : GridObject
    {
        public Actor Holder { get; internal set; }

        public bool IsBeingHeld => Holder != null;

        public override GridTransform Transform => Holder?.Transform ?? base.Transform;
    }
}
