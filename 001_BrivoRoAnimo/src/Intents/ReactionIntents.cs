namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// Issued by an object that another intent aims at (a hit, a spray, a throw); the object
    /// reacts in GridObject.OnTargeted. OriginIntent is the intent that aimed at it.
    /// </summary>
    public class OnTargetedIntent : Intent
    {
        public OnTargetedIntent(GridObject target, Intent originIntent) : base(target, originIntent) { }

        protected override bool Execute(SimulationRunner runner) => Source.OnTargeted(this, runner);
    }

    /// <summary>
    /// Issued by an object created during the step; OriginIntent is the intent that created it.
    /// </summary>
    public class OnCreatedIntent : Intent
    {
        public OnCreatedIntent(GridObject created, Intent originIntent) : base(created, originIntent) { }

        protected override bool Execute(SimulationRunner runner)
        {
            Source.OnCreated(this, runner);
            return true;
        }
    }

    /// <summary>
    /// Issued for an object destroyed during the step (or by a floor change); OriginIntent is the
    /// intent that destroyed it, if any.
    /// </summary>
    public class OnDestroyedIntent : Intent
    {
        public OnDestroyedIntent(GridObject destroyed, Intent originIntent) : base(destroyed, originIntent) { }

        protected override bool RunsOnDestroyedSource => true;

        protected override bool Execute(SimulationRunner runner)
        {
            Source.OnDestroyed(this, runner);
            return true;
        }
    }
}
