using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Character
{
    /// <summary>
    /// A character hands its held item (the Source) to the character it faces (Receiver). A
    /// receiver with free hands takes it (CycleNormal); one that holds something gives that back
    /// in exchange (CycleCompleting); a helpless or stunned receiver refuses (Refused).
    /// </summary>
    public class GiftIntent : Intent
    {
        public enum Results
        {
            None,
            CycleNormal,
            CycleCompleting,
            Refused,
        }

        public GiftIntent(CharacterObject giver, HoldableObject item, CharacterObject receiver) : base(item, null, giver)
        {
            Giver = giver;
            Receiver = receiver;
        }

        public CharacterObject Giver { get; }
        public CharacterObject Receiver { get; }
        public Results Result { get; private set; }

        public override GridObject ClaimedObject => Receiver;

        protected override void OnFailed() => Result = Results.Refused;

        protected override bool Execute(SimulationRunner runner)
        {
            var item = (HoldableObject)Source;
            if (item.Holder != Giver || !Receiver.IsOnGrid || Receiver.IsHelpless || Receiver.IsStunned)
            {
                Result = Results.Refused;
                return false;
            }

            Giver.ReleaseHeldObjectImmediate();
            var returned = Receiver.ReleaseHeldObjectImmediate();
            Receiver.TryHoldImmediate(item);
            if (returned != null) Giver.TryHoldImmediate(returned);
            Result = returned == null ? Results.CycleNormal : Results.CycleCompleting;
            return true;
        }
    }
}
