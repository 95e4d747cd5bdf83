using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Crystal
{
    /// <summary>
    /// A crystal (the Source) is collected by the actor that stepped onto it (OriginIntent is the
    /// step) and disappears.
    /// </summary>
    public class CollectCrystalIntent : Intent
    {
        public CollectCrystalIntent(CrystalObject crystal, Actor collector, Intent originIntent) : base(crystal, originIntent, collector) =>
            Collector = collector;

        public Actor Collector { get; }

        public new CrystalObject Source => (CrystalObject)base.Source;

        protected override bool Execute(SimulationRunner runner)
        {
            if (!Source.IsOnGrid) return false;
            Source.DestroyImmediate();
            return true;
        }
    }
}
