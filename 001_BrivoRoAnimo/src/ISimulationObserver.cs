using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo
{
    /// <summary>
    /// Watches the steps of a SimulationRunner (added to its observers), as a reward evaluator
    /// does.
    /// </summary>
    public interface ISimulationObserver
    {
        /// <summary>
        /// Before any intent of the step is issued; the grid is as the last step left it.
        /// </summary>
        void BeforeStep(SimulationRunner runner);

        /// <summary>
        /// Once per intent that ran during the step (took effect or not) and that a character's
        /// action led to, in the order they ran; called after the whole step was executed.
        /// </summary>
        void OnIntentExecuted(CharacterObject character, Intent intent);

        /// <summary>
        /// After every intent of the step was reported.
        /// </summary>
        void AfterStep(SimulationRunner runner);
    }
}
