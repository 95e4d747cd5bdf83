using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.WaterGun;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects
{
    /// <summary>
    /// A young plant: it grows into CreateGrown() after GrowthSteps steps, or at once when watered.
    /// </summary>
    public abstract class SproutObject : GridObject
    {
        [JsonProperty]
        public int Age { get; private set; }

        protected abstract int GrowthSteps { get; }

        protected abstract GridObject CreateGrown();

        private bool Grow() => TransformImmediate(CreateGrown());

        /// <summary>
        /// Water makes it grow at once, an axe's slash chops it, a spray of fire sets it alight.
        /// </summary>
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            switch (intent.OriginIntent)
            {
                case SprayWaterIntent:
                    return Grow();
                case SlashIntent:
                    DestroyImmediate();
                    return true;
                default:
                    return FireObject.CatchFire(this, intent);
            }
        }

        protected internal override void OnStepEnd(SimulationRunner runner)
        {
            if (++Age >= GrowthSteps) Grow();
        }
    }
}
