using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo
{
    public abstract partial class Actor
    {
        /// <summary>
        /// The intent that stands for what this actor did in its last step (a walk, a turn, a use),
        /// null when it did nothing; its views animate from it.
        /// </summary>
        public Intent MainIntent { get; internal set; }

        /// <summary>
        /// What the actor held when its last step began.
        /// </summary>
        public HoldableObject LastTurnHeldObject { get; private set; }

        internal void BeginStep()
        {
            MainIntent = null;
            LastTurnHeldObject = HeldObject;
        }

        /// <summary>
        /// Issues the intent that stands for this step's action and makes it the MainIntent.
        /// </summary>
        protected T IssueMainIntent<T>(SimulationRunner runner, T intent) where T : Intent
        {
            MainIntent = intent;
            return runner.Issue(intent);
        }
    }
}
