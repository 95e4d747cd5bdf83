/// <summary>
/// DialogueManager dispatches by range: QuestIsland_Min..QuestIsland_Max, AnimoPanel_Min..AnimoPanel_Max and
/// Item_Spawn1..Item_Spawn5, so each action stays inside its range. QuestIsland_Min focuses quest 1 and
/// AnimoPanel_Min opens the vision page.
/// </summary>
public enum PhraseActions
{
    None,
    LookAtBillboard,
    Glitch_Small,
    Glitch_Medium,
    Glitch_Large,
    WorldMap_RevealStoryState,
    Tutorial_SelectAnimo,
    Tutorial_PutAnimoToSleep,
    Tutorial_EnableRewardPanel,
    Tutorial_EnableNameBox,
    Tutorial_ActivateVision,
    Tutorial_DeactivateVision,
    Tutorial_SetCloudSpeed1x,
    Tutorial_SetCloudSpeed2x,
    Tutorial_SetCloudSpeed4x,
    Dense_PlayCloud,
    Dense_ExpandCloud,
    Dense_PlaceCrystals,
    QuestIsland_Min,
    QuestIsland_FocusQuest2,
    QuestIsland_FocusQuest3,
    QuestIsland_FocusQuest4,
    QuestIsland_FocusQuest5,
    QuestIsland_SpawnAnimo,
    QuestIsland_Max,
    AnimoPanel_Min,
    AnimoPanel_OpenActions,
    AnimoPanel_OpenNetwork,
    AnimoPanel_SetNameToImogenName,
    AnimoPanel_OpenCosmetics,
    AnimoPanel_ClosePanel,
    AnimoPanel_Max,
    Item_Spawn1,
    Item_Spawn2,
    Item_Spawn3,
    Item_Spawn4,
    Item_Spawn5
}
