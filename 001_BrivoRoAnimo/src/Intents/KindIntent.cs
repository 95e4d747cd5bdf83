namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// An intent whose effect belongs to its Source's kind: running it calls
    /// GridObject.ExecuteKindIntent, which the kind overrides (a dog being petted, a block maker
    /// making a block).
    /// </summary>
    public abstract class KindIntent : Intent
    {
        protected KindIntent(GridObject source, Intent originIntent = null, Actor causer = null) : base(source, originIntent, causer) { }

        protected override bool Execute(SimulationRunner runner) => Source.ExecuteKindIntent(this, runner);
    }
}
