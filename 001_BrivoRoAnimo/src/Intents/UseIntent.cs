namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// A character uses an item: the one it holds, or a kind usable on the grid in front of it.
    /// The item (the Source) does what its kind does in GridObject.OnUsed, issuing further intents
    /// (a slash, a spray) as reactions; the use took effect when OnUsed says so.
    /// </summary>
    public class UseIntent : Intent
    {
        public UseIntent(Actor user, GridObject item) : base(item, null, user) => User = user;

        public Actor User { get; }

        protected override bool Execute(SimulationRunner runner)
        {
            Source.UsedIntent = this;
            return Source.OnUsed(this, runner);
        }

        protected override void OnFailed() => Source.UsedIntent = this;
    }

    /// <summary>
    /// The use of a held item on the object in front of the user (painting it, feeding it).
    /// </summary>
    public class HeldUseIntent : UseIntent
    {
        public HeldUseIntent(Actor user, GridObject item, GridObject useTarget) : base(user, item) => UseTarget = useTarget;

        public GridObject UseTarget { get; }

        public override GridObject ClaimedObject => UseTarget;
    }
}
