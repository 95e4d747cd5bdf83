using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Objects.PaintBrush;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace Quest.Quests
{
    public class PaintQuestBehaviour : QuestBehaviour<PaintQuest>
    {
        public readonly List<QuestMarkerObject> QuestMarkerObjects = new();
        /// <summary>
        /// Filled on initialize with only the cells in the rectangle that can take blue paint.
        /// </summary>
        public readonly List<Vec2Int> PaintAreaPositions = new();

        public WaterGunObject ActualWaterGun { get; private set; } 
        public CharacterObject ActualBlueTeamCharacter { get; private set; } 
        public CharacterObject ActualRedTeamCharacter { get; private set; } 
        
        public BluePaintBrushObject ActualBluePaintBrush { get; private set; } 
        public RedPaintBrushObject ActualRedPaintBrush { get; private set; } 

        /// <summary>
        /// The percentage of tiles that are blue in the painted area
        /// E.g. if 50% of the tiles are blue, this property will return 0.5
        /// Formula: (Blue-painted tiles in painted area) / totalArea
        /// </summary>
        public float BlueTeamAreaPercentage
        {
            get
            {
                int bluePaintedTiles = 0;

                foreach (var pos in PaintAreaPositions)
                {
                    var blueTile = Grid.GetObjectAt(pos, TypeIds.BluePaint);
                    if (blueTile != null)
                        bluePaintedTiles++;
                }

                // E.g. 30 blue of 120 tiles gives 0.25. An empty area divides 0 by 0 and yields
                // NaN.
                return (float)bluePaintedTiles / TotalArea;
            }
        }

        /// <summary>
        /// The percentage of tiles that are red in the painted area
        /// E.g. if 50% of the tiles are red, this property will return 0.5
        /// Formula: (Red-painted tiles in painted area) / totalArea
        /// </summary>
        public float RedTeamAreaPercentage
        {
            get
            {
                int redPaintedTiles = 0;
                foreach (var pos in PaintAreaPositions)
                {
                    var redTile = Grid.GetObjectAt(pos, TypeIds.RedPaint);
                    if (redTile != null)
                        redPaintedTiles++;
                }

                return (float)redPaintedTiles / TotalArea;
            }
        }

        /// <summary>
        /// Total area that needs to be painted
        /// </summary>
        public int TotalArea => PaintAreaPositions.Count;
        
        /// <summary>
        /// The percentage of tiles that belong to the losing team.
        /// </summary>
        public float LosingTeamPercentage => Mathf.Min(BlueTeamAreaPercentage, RedTeamAreaPercentage);

        /// <summary>
        /// The percentage of tiles that belong to the winning team.
        /// </summary>
        public float WinningTeamPercentage => Mathf.Max(BlueTeamAreaPercentage, RedTeamAreaPercentage);

        /// <summary>
        /// This is the combined painted share, so progress reaches 1 only when every area tile
        /// holds red or blue paint. E.g. 0.3 red plus 0.5 blue gives 0.8. The clamp covers a sum
        /// above 1.
        /// </summary>
        protected override float CalculateProgress()
            => MathHelpers.Clamp01(LosingTeamPercentage + WinningTeamPercentage);


        public override void OnInitialize()
        {
            base.OnInitialize();

            int curX, destX, curZ, destZ;
            (curX, destX) = (QuestAsset.BottomLeftPaintAreaPos.x, QuestAsset.TopRightPaintAreaPos.x);
            (curZ, destZ) = (QuestAsset.BottomLeftPaintAreaPos.z, QuestAsset.TopRightPaintAreaPos.z);
            
            // We assume that the x and z coordinates are correctly sorted.
            
            // Bottom left tile is minimum
            // Top left tile is minimum x, maximum z
            // Bottom right tile is maximum x, minimum z
            // Top right tile is maximum
            
            PaintAreaPositions.Clear();
            // Inclusive on both ends: x from 2 to 4 and z from 0 to 1 yields at most 6 cells.
            for (int i = curX; i <= destX; i++)
            {
                for (int j = curZ; j <= destZ; j++)
                {
                    var cell = (i, j);
                    // Cells that cannot take blue paint are left out, so they neither need
                    // painting nor count toward either team.
                    if(Grid.CanPlace(TypeIds.BluePaint, cell))
                        PaintAreaPositions.Add(cell);
                }
            }
            
            QuestAsset.QuestMarkers.GetObjects(Grid, QuestMarkerObjects);

            ActualWaterGun = QuestAsset.SelectedWaterGun.GetObject(Grid);
            ActualRedPaintBrush = QuestAsset.SelectedRedPaintBrush.GetObject(Grid);
            ActualBluePaintBrush = QuestAsset.SelectedBluePaintBrush.GetObject(Grid);
        }
        
        public override void OnReset()
        {
            // We assume that the marker is standing on a Character
            var blueTeamMarker = QuestAsset.SelectedBlueQuestMarker.GetObject(Grid);
            var redTeamMarker = QuestAsset.SelectedRedQuestMarker.GetObject(Grid);
            
            // We assume that the marker is standing on a Character
            ActualBlueTeamCharacter = Grid.GetObjectAt<CharacterObject>(blueTeamMarker.Cell);
            ActualRedTeamCharacter = Grid.GetObjectAt<CharacterObject>(redTeamMarker.Cell);
            
            // Every paint object on the grid is destroyed, including paint outside the area.
            var paints = Grid.LeaseObjectsOfType<PaintObject>();
            // Walked from the end, so the loop stays correct if destroying a paint removes it from
            // this list.
            for (int i = paints.List.Count - 1; i >= 0; i--)
            {
                var paint = paints.List[i];
                if (paint == null || paint.WasDestroyedOrTransformed)
                    continue;
                
                paint.DestroyImmediate();
            }
            
            // Remove red paint brush and replace it
            {
                // The current brush is destroyed and a new one is placed at the original grid's
                // brush position. ActualRedPaintBrush changes only if placing succeeds, either
                // directly or after fixing overlaps at that cell.
                var redPaintBrush = ActualRedPaintBrush;
                if (redPaintBrush != null && !redPaintBrush.WasDestroyedOrTransformed)
                    ActualRedPaintBrush.DestroyImmediate();

                var originalRedPaintBrush = QuestAsset.SelectedRedPaintBrush.GetObject(Island.OriginalGrid);
                var newRedPaintBrush=new RedPaintBrushObject();

                // This tries to let the paint brush stay on the physical segment, rather than freaking out about floating in the air.
                if(Grid.PlaceOnImmediate(newRedPaintBrush, originalRedPaintBrush.Transform) || 
                   TryFixOverlaps(newRedPaintBrush, originalRedPaintBrush.Cell) && Grid.PlaceOnImmediate(newRedPaintBrush, originalRedPaintBrush.Transform))
                    ActualRedPaintBrush = newRedPaintBrush;
            }
            
            // Remove blue paint brush and replace it
            {
                // Same replacement as for the red brush, applied to ActualBluePaintBrush.
                var bluePaintBrush = ActualBluePaintBrush;
                if (bluePaintBrush != null && !bluePaintBrush.WasDestroyedOrTransformed)
                    ActualBluePaintBrush.DestroyImmediate();

                var originalBluePaintBrush = QuestAsset.SelectedBluePaintBrush.GetObject(Island.OriginalGrid);
                var newBluePaintBrush=new BluePaintBrushObject();

                // This tries to let the paint brush stay on the physical segment, rather than freaking out about floating in the air.
                if(Grid.PlaceOnImmediate(newBluePaintBrush, originalBluePaintBrush.Transform) || 
                   TryFixOverlaps(newBluePaintBrush, originalBluePaintBrush.Cell) && Grid.PlaceOnImmediate(newBluePaintBrush, originalBluePaintBrush.Transform))
                    ActualBluePaintBrush = newBluePaintBrush;
            }

            // Remove water gun and replace it
            {
                // Same replacement again for the water gun. ActualWaterGun changes only on
                // successful placement.
                var wg = ActualWaterGun;
                if (wg != null && !wg.WasDestroyedOrTransformed)
                    ActualWaterGun.DestroyImmediate();
                
                var originalWg = QuestAsset.SelectedWaterGun.GetObject(Island.OriginalGrid);
                var newWg = new WaterGunObject();

                // This tries to let the water gun stay on the physical segment, rather than freaking out about floating in the air.
                if(Grid.PlaceOnImmediate(newWg, originalWg.Transform) || 
                   TryFixOverlaps(newWg, originalWg.Cell) && Grid.PlaceOnImmediate(newWg, originalWg.Transform))
                    ActualWaterGun = newWg;
            }
            
            // Markers come off the grid only after their cells were used above to find the team
            // characters.
            foreach(var questMarkerObject in QuestMarkerObjects)
            {
                if (!questMarkerObject.IsOnGrid)
                    continue;
                
                // The behaviour will still be there -> remove it
                var gridObjectBehaviour = Level.Controller.GetItemBehaviour(questMarkerObject);
                Level.Controller.RemoveObjectFromGridAndLevel(gridObjectBehaviour, false);
            }
        }
        
        public override void OnAfterStep()
        {
            base.OnAfterStep();

            if (State != QuestStates.InProgress)
                return;
            
            if (!Progress.IsGreaterThanOrApproxEqualTo(1))
                return;

            // E.g. with 0.4 required on 100 tiles, 60:40 completes and 70:30 fails.
            if (LosingTeamPercentage < QuestAsset.LosingTeamPercentageRequired)
                FailQuest(false);
            else
            {
                // A tie counts as a blue win.
                var winningTeam = BlueTeamAreaPercentage >= RedTeamAreaPercentage ? ActualBlueTeamCharacter : ActualRedTeamCharacter;
                var winningTeamCharacterBehaviour = Level.Controller.GetCharacterBehaviour(winningTeam);
                
                Complete(winningTeamCharacterBehaviour);
            }
        }

        public override void Update()
        {
            base.Update();
            
            // Only place the quest markers, when they're not yet active
            // We don't place them when the quest starts to help the player find the area of effect
            if (State != QuestStates.InProgress)
            {
                // Markers are re-added only while the quest is not running, and OnReset takes them
                // off again.
                foreach(var questMarkerObject in QuestMarkerObjects)
                {
                    if(questMarkerObject.IsOnGrid)
                        continue;
                    
                    // Anything but an item block on the marker's cell is removed first so the
                    // marker can take its place.
                    var objectToReplace = Grid.GetObjectAt( 
                        questMarkerObject.Cell, 
                        it => it.Info.TypeId != TypeIds.ItemBlock);
                    if (objectToReplace != null)
                    {
                        var behaviourOfObjectToReplace = Level.Controller.GetItemBehaviour(objectToReplace);
                        if(behaviourOfObjectToReplace != null)
                            Level.Controller.RemoveObjectFromGridAndLevel(behaviourOfObjectToReplace, true);
                    }

                    var questMarkerTransform = questMarkerObject.Transform;
                    
                    // The floor is set to the marker's stored height before the marker is added
                    // back.
                    if (Grid.GetFloorHeight(questMarkerTransform.Cell) != questMarkerTransform.Position.Y)
                        Level.Controller.TrySetFloorHeight(questMarkerTransform.Cell, questMarkerTransform.Position.Y);
                    
                    Level.Controller.TryAddItemToGridAndLevel(questMarkerObject, targetPos: questMarkerTransform);
                }
            }
        }

        /// <summary>
        /// A reset is also required once either brush or the water gun is missing, destroyed or
        /// transformed. An empty character list already returns true here.
        /// </summary>
        public override bool RequiresQuestReset()
        {
            if (Characters.TrueForAll(it => it?.Character?.IsHelpless == true))
                return true;
            
            var blueBrush = ActualBluePaintBrush;
            if (blueBrush == null || blueBrush.WasDestroyedOrTransformed)
                return true;
            var redBrush = ActualRedPaintBrush;
            if (redBrush == null || redBrush.WasDestroyedOrTransformed)
                return true;
            var wg = ActualWaterGun;
            if (wg == null || wg.WasDestroyedOrTransformed)
                return true;
            
            return false;
        }
    }
}
