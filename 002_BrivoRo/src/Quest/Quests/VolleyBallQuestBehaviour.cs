using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace Quest.Quests
{
    /// <summary>
    /// The characters found by the red and blue markers play the quest's ball to each other: a
    /// kick of that ball by a team's character whose flight passes over the other team's paint is
    /// a flyover for that team, and the first team to reach FlyOversRequired completes the quest.
    /// A ball that lands on grass ends the rally; the island controller fails the quest then.
    /// </summary>
    public class VolleyBallQuestBehaviour : QuestBehaviour<VolleyBallQuest>
    {
        public List<QuestMarkerObject> QuestMarkerObjects { get; private set; } = new();

        public BallObject ActualBall;

        public CharacterObject ActualBlueTeamCharacter { get; private set; }
        public CharacterObject ActualRedTeamCharacter { get; private set; }

        public int NumRedFlyOvers;
        public int NumBlueFlyOvers;

        private readonly HashSet<Vec2Int> _redSide = new();
        private readonly HashSet<Vec2Int> _blueSide = new();

        public int WinningTeamFlyOvers => Mathf.Max(NumRedFlyOvers, NumBlueFlyOvers);

        protected override float CalculateProgress()
            => MathHelpers.Clamp01((float)WinningTeamFlyOvers / QuestAsset.FlyOversRequired);

        public override void OnInitialize()
        {
            base.OnInitialize();

            NumRedFlyOvers = 0;
            NumBlueFlyOvers = 0;

            QuestAsset.QuestMarkers.GetObjects(Grid, QuestMarkerObjects);
            // The sides are the painted cells as authored, so paint lost during play still counts.
            CollectCells(QuestAsset.SelectedRedPaints, _redSide);
            CollectCells(QuestAsset.SelectedBluePaints, _blueSide);

            ActualBall = QuestAsset.SelectedBall.GetObject(Grid);
        }

        private void CollectCells<T>(GridObjectReferenceList<T> paints, HashSet<Vec2Int> cells) where T : GridObject
        {
            cells.Clear();
            using var _ = PooledList<T>.Acquire(out var objects);
            paints.GetObjects(Island.OriginalGrid, objects);
            foreach (var paint in objects)
            {
                if (paint != null)
                    cells.Add(paint.Cell);
            }
        }

        public override void OnReset()
        {
            NumRedFlyOvers = 0;
            NumBlueFlyOvers = 0;

            // We assume that each marker is standing on a Character
            var blueTeamMarker = QuestAsset.SelectedBlueQuestMarker.GetObject(Grid);
            var redTeamMarker = QuestAsset.SelectedRedQuestMarker.GetObject(Grid);
            ActualBlueTeamCharacter = Grid.GetObjectAt<CharacterObject>(blueTeamMarker.Cell);
            ActualRedTeamCharacter = Grid.GetObjectAt<CharacterObject>(redTeamMarker.Cell);

            ResetBall();

            // Markers come off the grid only after their cells were used to find the players.
            foreach (var questMarkerObject in QuestMarkerObjects)
            {
                if (!questMarkerObject.IsOnGrid)
                    continue;
                var gridObjectBehaviour = Level.Controller.GetItemBehaviour(questMarkerObject);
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
                if (projectileIntent == null || projectileIntent.Source != ActualBall)
                    continue;

                if (characterBehaviour.GridObject == ActualRedTeamCharacter && IsOver(projectileIntent, _blueSide))
                {
                    NumRedFlyOvers++;
                    interactor = characterBehaviour;
                }
                else if (characterBehaviour.GridObject == ActualBlueTeamCharacter && IsOver(projectileIntent, _redSide))
                {
                    NumBlueFlyOvers++;
                    interactor = characterBehaviour;
                }
            }

            if (Progress.IsGreaterThanOrApproxEqualTo(1))
                Complete(interactor);
        }

        private static bool IsOver(ProjectileIntent intent, HashSet<Vec2Int> side)
        {
            foreach (var point in intent.Path)
            {
                if (side.Contains(point.Position.XZ))
                    return true;
            }
            return false;
        }

        public override void Update()
        {
            base.Update();

            // Markers show where the players go while the quest is not running; OnReset takes
            // them off again.
            if (State == QuestStates.InProgress)
                return;
            foreach (var questMarkerObject in QuestMarkerObjects)
            {
                if (questMarkerObject.IsOnGrid)
                    continue;

                var objectToReplace = Grid.GetObjectAt(questMarkerObject.Cell, it => it.Info.TypeId != TypeIds.ItemBlock);
                if (objectToReplace != null)
                {
                    var behaviourOfObjectToReplace = Level.Controller.GetItemBehaviour(objectToReplace);
                    if (behaviourOfObjectToReplace != null)
                        Level.Controller.RemoveObjectFromGridAndLevel(behaviourOfObjectToReplace, true);
                }

                var questMarkerTransform = questMarkerObject.Transform;
                if (Grid.GetFloorHeight(questMarkerTransform.Cell) != questMarkerTransform.Position.Y)
                    Level.Controller.TrySetFloorHeight(questMarkerTransform.Cell, questMarkerTransform.Position.Y);

                Level.Controller.TryAddItemToGridAndLevel(questMarkerObject, questMarkerTransform);
            }
        }

        /// <summary>A new ball like the authored one, where the authored one stood.</summary>
        private void ResetBall()
        {
            if (ActualBall != null && !ActualBall.WasDestroyedOrTransformed)
                Level.Controller.RemoveObjectFromGridAndLevel(ActualBall, true);

            var originalBall = QuestAsset.SelectedBall.GetObject(Island.OriginalGrid);
            var ball = new BallObject { VariantId = originalBall.VariantId };
            if (Grid.PlaceOnImmediate(ball, originalBall.Transform) ||
                TryFixOverlaps(ball, originalBall.Cell) && Grid.PlaceOnImmediate(ball, originalBall.Transform))
                ActualBall = ball;
        }

        public override bool RequiresQuestReset() => Characters.TrueForAll(it => it?.Character?.IsHelpless == true);
    }
}
