using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.SnowPal
{
    /// <summary>
    /// Issued by a snowpal (the Source) hurt by a hit (OriginIntent); the snowpal's kind takes the
    /// damage (ExecuteKindIntent).
    /// </summary>
    public class OnSnowPalHurtIntent : KindIntent
    {
        public OnSnowPalHurtIntent(GridObject snowPal, Intent originIntent) : base(snowPal, originIntent) { }
    }
}
