/*
 * Runs a two-team ball game on the voxel grid. After each simulation step it checks every
 * character's caused projectile intent, and when the ball's flight path enters a team's painted
 * goal area it adds or removes a goal and respawns the ball. A reset clears the scores, takes each
 * team's character from whatever stands on that team's marker cell, respawns the ball and lifts
 * any placed quest markers off the grid. While the quest is not in progress, Update puts the
 * markers back, and on every frame it copies the scores to the island scoreboard.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace Quest.Quests
{
    public class FootBallQuestBehaviour : QuestBehaviour<FootBallQuest>
    {
        public List<QuestMarkerObject> QuestMarkerObjects { get; private set; } = new();
        
        public BallObject ActualBall;


        public CharacterObject ActualBlueTeamCharacter { get; private set; } 
        public CharacterObject ActualRedTeamCharacter { get; private set; } 
        
        public int NumBlueGoals;
        public int NumRedGoals;

        public int LosingTeamGoals => Mathf.Min(NumBlueGoals, NumRedGoals);
        public int WinningTeamGoals => Mathf.Max(NumBlueGoals, NumRedGoals);

        /// <summary>
        /// Only the leading team counts toward progress. For example, a score of 2–1 with
        /// WinningTeamGoalsRequired 3 gives 2/3 ≈ 0.67, and a score of 4–1 is clamped to 1.
        /// </summary>
        protected override float CalculateProgress()
            => MathHelpers.Clamp01((float)WinningTeamGoals / QuestAsset.WinningTeamGoalsRequired);


        public override void OnInitialize()
        {
            base.OnInitialize();

            NumBlueGoals = 0;
            NumRedGoals = 0;
            
            QuestAsset.QuestMarkers.GetObjects(Grid, QuestMarkerObjects);
            
            ActualBall = QuestAsset.SelectedBall.GetObject(Grid);
        }
        
        public override void OnReset()
        {
            NumBlueGoals = 0;
            NumRedGoals = 0;
            
            // We assume that the marker is standing on a Character
            var blueTeamMarker = QuestAsset.SelectedBlueQuestMarker.GetObject(Grid);
            var redTeamMarker = QuestAsset.SelectedRedQuestMarker.GetObject(Grid);
            
            // We assume that the marker is standing on a Character
            ActualBlueTeamCharacter = Grid.GetObjectAt<CharacterObject>(blueTeamMarker.Cell);
            ActualRedTeamCharacter = Grid.GetObjectAt<CharacterObject>(redTeamMarker.Cell);
            
            ResetBall();
            
            foreach(var questMarkerObject in QuestMarkerObjects)
            {
                if (!questMarkerObject.IsOnGrid)
                    continue;
                
                // The behaviour will still be there -> remove it
                var gridObjectBehaviour = Level.Controller.GetItemBehaviour(questMarkerObject);
                // These markers are placed again by Update while the quest is not in progress.
                Level.Controller.RemoveObjectFromGridAndLevel(gridObjectBehaviour, false);
            }
        }
        
        public override void OnAfterStep()
        {
            base.OnAfterStep();

            if (State != QuestStates.InProgress)
                return;

            CharacterBehaviour interactor = null;

            foreach (var characterBehaviour in Characters)
            {
                if (characterBehaviour == null)
                    continue;
                
                var projectileIntent = characterBehaviour.Character.FindCausedIntent<ProjectileIntent>(Grid);
                if (projectileIntent == null)
                    continue;
                
                // Only flights of the current ball count. After ResetBall swaps in a new ball,
                // intents that still name the old one stop matching.
                if (projectileIntent.Source != ActualBall)
                    continue;
                
                var interactorIsRedTeam = characterBehaviour.GridObject == ActualRedTeamCharacter;
                var interactorIsBlueTeam = characterBehaviour.GridObject == ActualBlueTeamCharacter;
                var (blueGoal, redGoal) = GetGoals(Grid, projectileIntent);

                // A goal in this area counts for red only if red's own character shot it. If any
                // other character shoots it, blue loses a goal instead.
                if (redGoal)
                {
                    if (interactorIsRedTeam)
                    {
                        NumRedGoals++;
                        interactor = characterBehaviour;
                    }
                    else
                    {
                        NumBlueGoals--;
                    }
                }

                if (blueGoal)
                {
                    if (interactorIsBlueTeam)
                    {
                        NumBlueGoals++;
                        interactor = characterBehaviour;
                    }
                    else
                    {
                        NumRedGoals--;
                    }
                }

                // Clamping keeps each score in 0..99, so a deduction when a score is already 0 has
                // no effect.
                NumRedGoals = Mathf.Clamp(NumRedGoals, 0, 99);
                NumBlueGoals = Mathf.Clamp(NumBlueGoals, 0, 99);
                
                // Respawning right after a goal changes ActualBall, so later characters in this
                // same loop cannot score again from the old flight.
                if(blueGoal || redGoal)
                    ResetBall();
            }

            // Past this point the leading team has reached its target. For example, with targets 1
            // and 3, a score of 3–0 fails the quest and 3–1 completes it. Interactor is the
            // character who scored during this step, or null if none did.
            if (!Progress.IsGreaterThanOrApproxEqualTo(1))
                return;

            if (LosingTeamGoals < QuestAsset.LosingTeamGoalsRequired)
                FailQuest(false);
            else Complete(interactor);
        }
        
        public override void Update()
        {
            base.Update();
            
            // Only place the quest markers, when they're not yet active
            // We don't place them when the quest starts to help the player find the area of effect
            if (State != QuestStates.InProgress)
            {
                foreach(var questMarkerObject in QuestMarkerObjects)
                {
                    if(questMarkerObject.IsOnGrid)
                        continue;
                    
                    // Clears the marker's cell of any object that is not of the ItemBlock type, so
                    // the marker can be added there.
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
                    
                    // The floor height is set to the marker's stored height so that it is placed
                    // at its saved elevation.
                    if (Grid.GetFloorHeight(questMarkerTransform.Cell) != questMarkerTransform.Position.Y)
                        Level.Controller.TrySetFloorHeight(questMarkerTransform.Cell, questMarkerTransform.Position.Y);
                    
                    Level.Controller.TryAddItemToGridAndLevel(questMarkerObject, targetPos: questMarkerTransform);
                }
            }

            // The island's scoreboard shows the goals.
            if (IslandController.GetComponentInChildren<IslandScoreboard>() is { } scoreboard)
                (scoreboard.RedScore, scoreboard.BlueScore) = (NumRedGoals, NumBlueGoals);
        }

        private void ResetBall()
        {
            // The old ball is removed only while it is still on the level, so a ball that was
            // already destroyed or transformed is skipped.
            if(ActualBall != null && !ActualBall.WasDestroyedOrTransformed)
                Level.Controller.RemoveObjectFromGridAndLevel(ActualBall, true);

            // The ball's start position and variant come from the original grid, so the ball
            // returns to its starting spot no matter where the live copy went.
            var originalBall = QuestAsset.SelectedBall.GetObject(Island.OriginalGrid);
            var newBall = new BallObject()
            {
                VariantId = originalBall.VariantId,
            };

            // This tries to let the ball stay on the physical segment, rather than freaking out about floating in the air.
            if(Grid.PlaceOnImmediate(newBall, originalBall.Transform) || 
               TryFixOverlaps(newBall, originalBall.Cell) && Grid.PlaceOnImmediate(newBall, originalBall.Transform))
                ActualBall = newBall;
        }

        /// <summary>
        /// A null entry, or one without a character, counts as not helpless and blocks the reset.
        /// An empty list returns true.
        /// </summary>
        public override bool RequiresQuestReset() => Characters.TrueForAll(it => it?.Character?.IsHelpless == true);
        
        /// <summary>
        /// Returns whether the projectile path scored a goal for the blue team and for the red team
        /// </summary>
        public static (bool BlueGoal, bool RedGoal) GetGoals(VoxelGrid grid, ProjectileIntent pi)
        {
            bool blueGoal = false;
            bool redGoal = false;
            
            bool redPathStart = false;
            bool bluePathStart = false;
            
            // A tile with no paint falls to the default case. A goal is counted when the path
            // reaches a tile of one colour after passing any tile that is not that colour. For
            // example, Red, Red, unpainted, Blue sets redGoal when it reaches the Blue tile, and
            // Red, Red alone scores nothing. Both results can be true for one path.
            foreach(var pathPoint in pi.Path)
            {
                var tile = grid.GetObjectAt<PaintObject>(pathPoint.Position.XZ);
                
                switch(tile?.TypeId)
                {
                    case TypeIds.RedPaint:
                        blueGoal |= redPathStart;
                        bluePathStart = true;
                        break;
                    
                    case TypeIds.BluePaint:
                        redGoal |= bluePathStart;
                        redPathStart = true;
                        break;
                    
                    default:
                        redPathStart = true;
                        bluePathStart = true;
                        break;
                }
            }

            return (blueGoal, redGoal);
        }
    }
}
