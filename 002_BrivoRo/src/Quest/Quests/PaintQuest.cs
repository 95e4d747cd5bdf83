using BrivoRo.Animo;
using BrivoRo.Animo.Objects.PaintBrush;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Objects.WaterGun;
using UnityEngine;

namespace Quest.Quests
{
    public class PaintQuest : QuestAsset<PaintQuestBehaviour>
    {
        // Every team needs a water gun and a paintbrush to be able to paint floors (by a separate order)
        // Here we give the objects which should be placed down for the blue and red team in order to be able to play this quest
        
        public GridObjectReference<WaterGunObject> SelectedWaterGun;
        
        public GridObjectReference<RedPaintBrushObject> SelectedRedPaintBrush;
        
        public GridObjectReference<BluePaintBrushObject> SelectedBluePaintBrush;

        
        // Each team needs a single marker with Red and Blue team respectively, to find the character of that team
        
        public GridObjectReference<QuestMarkerObject> SelectedRedQuestMarker;

        public GridObjectReference<QuestMarkerObject> SelectedBlueQuestMarker;
        
        
        // Which area of the map needs to be painted (Parameter to the quest)
        
        [GridPosition] 
        public Vector3Int BottomLeftPaintAreaPos;

        /// <summary>
        /// Both corners are inclusive. On each axis the bottom-left value must not exceed the
        /// top-right one, or the area is empty.
        /// </summary>
        [GridPosition]
        public Vector3Int TopRightPaintAreaPos;
        
        

        /// <summary>
        /// The share of the area the losing team must hold once everything is painted, e.g. 0.4 of
        /// 100 tiles needs 40. Less fails the quest.
        /// </summary>
        public float LosingTeamPercentageRequired = 0.4f;
    }
}
