/*
 * Builds a heuristic-driven CharacterObject in place of the FakeAgentObject type, using the husk's
 * id and the chosen heuristic behaviour.
 */
using System;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.FakeAgent;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.HeuristicAI;

public class FakeAgentObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType { get => typeof(FakeAgentObject); }

    public HeuristicBehaviours AutonimoBehaviour;
    public CharacterAnimation Husk;

    public override GridObject CreateSimulationInstance(ItemVariant variant, VoxelGrid grid)
    {
        // The new id is one below the smallest existing character id and is never above -1. Ids 3
        // and -2 give -3, and no characters give -1.
        int id = 0;
        foreach(CharacterObject c in grid.Characters)
        {
            id = Math.Min(id, c.CharacterId);
        }

        return new CharacterObject(id-1, Husk.HuskId)
        {
            HeuristicBehaviour = AutonimoBehaviour,
            ForceHeuristicBehaviour = true
        };
    }
}
