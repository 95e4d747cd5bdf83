/*
 * Holds the references to one Autonimo character, the wilted flowers and the water guns that
 * GiftFlowerToAutonimoQuestBehaviour is bound to.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Objects.WiltedFlower;

public class GiftFlowerToAutonimoQuest : QuestAsset<GiftFlowerToAutonimoQuestBehaviour>
{
    public GridObjectReference<CharacterObject> SelectedAutonimo;

    public GridObjectReferenceList<WiltedFlowerObject> SelectedWiltedFlowers = new();

    public GridObjectReferenceList<WaterGunObject> SelectedWaterGuns = new();
}
