using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Flamethrower;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Actions = BrivoRo.Animo.Objects.Character.CharacterObject.Actions;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 12: quests on their islands, entered through the main scene's LevelManager.</summary>
    public class QuestTests
    {
        public static IEnumerable<object[]> IslandQuests => PrefabLibrary.Instance.QuestIslands
            .Where(i => i != PrefabLibrary.Instance.TutorialIsland)
            .SelectMany(i => i.QuestAssets.Select(q => new object[] { q.name }));

        /// <summary>Opens the quest's island past its discovery phase, with the quests it waits for done.</summary>
        private static (Level Level, QuestBehaviour Quest) Open(string questName)
        {
            GameFixture.StartGame();
            var manager = MainScene.Load(true);
            var island = PrefabLibrary.Instance.QuestIslands.First(i => i.QuestAssets.Any(q => q.name == questName));
            var asset = island.QuestAssets.First(q => q.name == questName);
            CommonSaveData.SetVisitedIsland(island.SaveId);
            foreach (var before in asset.Options.UnlockCondition.CompletedQuests)
            {
                CommonSaveData.SetQuestCompleted(before.QuestId, true);
            }
            manager.OpenOverworld(island);
            manager.Anim_OnOverworldEnter();
            GameFixture.RunFrames(1, 0.01f);
            return (manager.Level, manager.Overworld.IslandController.GetQuestBehaviour(asset.QuestId));
        }

        /// <summary>Places a player's Animo on every marker of the quest, as the user drops them there.</summary>
        private static List<CharacterBehaviour> Join(Level level, QuestBehaviour quest)
        {
            var characters = new List<CharacterBehaviour>();
            var id = 1;
            foreach (var marker in quest.QuestAsset.QuestMarkers.List)
            {
                while (level.Grid.GetCharacter(id) != null) id++;
                var cell = level.Grid.GetObjectById<QuestMarkerObject>(marker.InstanceId).Transform;
                characters.Add(level.Controller.TryAddCharacterToGridAndLevel(id++, cell, true));
            }
            return characters;
        }

        [Theory]
        [MemberData(nameof(IslandQuests))]
        public void QuestStartsWithAllMarkersTakenAndFailsWhenAnAnimoIsPickedUp(string questName)
        {
            var (level, quest) = Open(questName);
            Assert.Equal(QuestStates.Active, quest.State);
            var bubbles = Object.FindObjectOfType<QuestBubbleContainer>();
            var characters = Join(level, quest);
            Assert.All(characters, Assert.NotNull);
            Assert.Equal(QuestStates.InProgress, quest.State);
            Assert.Equal(QuestResults.Reset, quest.Result);
            Assert.InRange(quest.Progress, 0, 0.99f);
            Assert.Equal(1, CommonSaveData.GetQuestAttempts(quest.QuestId));

            for (var turn = 0; turn < 2; turn++)
            {
                characters.ForEach(c => c.Character.NextAction = Actions.IdleTurn); // not off the edge at random
                GameFixture.RunFrames(1, level.StepDelay);
            }
            Assert.Equal(QuestStates.InProgress, quest.State);
            // One bubble per marker of the island's quests; the quest's first one rides on its Animo.
            GameFixture.RunFrames(1, 0.01f);
            Assert.Equal(quest.IslandController.QuestBehaviours.Sum(q => q.MarkerCount), bubbles.QuestBubbles.Count);
            var bubble = bubbles.QuestBubbles.Single(b => b.QuestBehaviour == quest && b.MarkerIndex == 0);
            Assert.Equal(characters[0].BubblePivotAnchor.position, bubble.transform.position);
            // The player's pointer picks it up: a click on its cell selects it where it stands on its marker (the sports quests take theirs
            // off) and lifts nothing, and a drag from there lifts it.
            var cell = characters[0].GridObject.Cell;
            // From a slant, the pointer on its cell passes beside the bubble over its head.
            Ui.LookAt(level.View.CellToWorldGroundPosition(cell, GroundCoordinateTypes.Floor), new Vector3(0, 10, -4));
            Ui.Click(level, cell);
            Assert.Same(characters[0].GridObject, LevelEditor.Instance.GridSelection.CurrentGridObject);
            Assert.Equal(QuestStates.InProgress, quest.State);
            Ui.Point(level, cell);
            Mouse.current.press.Press();
            Ui.Point(level, cell, 1);
            Ui.Point(level, cell, 12);
            Assert.True(LevelEditor.Instance.Dragger.IsDragging);
            Assert.Equal(QuestResults.Failed, quest.Result);
            Assert.False(quest.FailedQuietly);
            Assert.Equal(QuestStates.Active, quest.State);
            Assert.False(quest.QuestAsset.HasBeenCompleted);
            Mouse.current.press.Release();
        }

        /// <summary>
        /// How a quest is won, as turns "Held>Target:Action" taken in a loop ('-' for none): the Animo on the first marker
        /// holds an item of Held, meets objects of Target ('+' for a row of them) in front of it (moved there as the editor's
        /// drag would), and acts.
        /// </summary>
        public static TheoryData<string, string> Wins => new()
        {
            { "Garden_Sparks", "->Crystal:MoveForward" },
            { "Garden_Flowerbed", "->Crystal:MoveForward" },
            { "Lava_Sparks", "->Crystal:MoveForward" },
            { "Lava_Crossing", "->Crystal:MoveForward" },
            { "Dog_Pet", "->Dog:Interact" },
            { "Dog_Fetch", "Ball>-:UseItem" },
            { "Garden_Wilted", "WaterGun>WiltedFlower:UseItem" },
            { "Harvest_Water", "WaterGun>TreeSprout:UseItem" },
            { "Garden_Seeds", "FlowerSeed>-:UseItem" },
            { "Garden_OneSeed", "TreeFruit>-:UseItem;WaterGun>TreeSprout:UseItem" },
            { "Garden_Gift", "Flower>Character:Interact" },
            { "Cave_Torches", "Flamethrower>Torch:UseItem" },
            { "Harvest_Chop", "Axe>Character:UseItem" },
            { "Snow_Defeat", "SmallSnowball>SnowPal:UseItem" },
            { "Snow_Build", "->LargeSnowball+LargeSnowball:MoveForward" },
        };

        /// <summary>Joins the quest and takes its turns (see <see cref="Wins"/>) until it is won or 12 have passed; returns the Animo that played.</summary>
        private static CharacterObject Play(Level level, QuestBehaviour quest, string turns)
        {
            var character = Join(level, quest)[0].Character;
            var grid = level.Grid;
            GameFixture.RunFrames(1, level.StepDelay); // the quest's start wait
            var used = new HashSet<GridObject>();
            var script = turns.Split(';');
            for (var turn = 0; turn < 12 && quest.Result != QuestResults.Complete; turn++)
            {
                var parts = script[turn % script.Length].Split('>', ':');
                TypeIds? Type(string name) => name == "-" ? null : System.Enum.Parse<TypeIds>(name);
                if (Type(parts[0]) is { } h && character.HeldObject?.TypeId != h)
                {
                    // One from the island, or a new one as the item tool would make once they are used up.
                    var item = grid.FindObject(o => o.TypeId == h && o != character.HeldObject) ?? ObjectRegistry.GetInfo(h).CreateObject();
                    Assert.True(character.TryHoldImmediate((HoldableObject)item));
                }
                var targets = parts[1].Split('+');
                foreach (var dir in new[] { Vec2Int.Forward, Vec2Int.Right, Vec2Int.Back, Vec2Int.Left })
                {
                    bool Free(int i) => grid.GetFloorHeight(character.Cell + dir * i) == grid.GetFloorHeight(character.Cell) && grid.GetObjectsAt(character.Cell + dir * i).Count == 0;
                    if (Enumerable.Range(1, targets.Length).All(Free))
                    {
                        character.TryRotateImmediate(dir);
                        break;
                    }
                }
                for (var i = 0; i < targets.Length; i++)
                {
                    if (Type(targets[i]) is not { } t) continue;
                    bool Fits(GridObject o) => o.TypeId == t && o.IsOnGrid && o != character;
                    var obj = grid.FindObject(o => Fits(o) && !used.Contains(o)) ?? grid.FindObject(Fits);
                    Assert.NotNull(obj);
                    used.Add(obj);
                    grid.RemoveFromGridImmediate(obj);
                    var cell = character.Cell + character.Transform.Forward * (i + 1);
                    Assert.True(grid.PlaceOnImmediate(obj, new GridTransform(grid.GetSurfacePosition(cell), obj.Direction)));
                }
                character.NextAction = System.Enum.Parse<Actions>(parts[2]);
                GameFixture.RunFrames(1, level.StepDelay);
            }
            return character;
        }

        [Theory]
        [MemberData(nameof(Wins))]
        public void QuestIsCompletedFromTheGridAndTheCompletionIsSaved(string questName, string turns)
        {
            var (level, quest) = Open(questName);
            Play(level, quest, turns);
            Assert.Equal(QuestResults.Complete, quest.Result);
            Assert.True(quest.QuestAsset.HasBeenCompleted);

            GameFixture.RunFrames(1, 0.01f);
            GameFixture.StartGame(clearData: false);
            Assert.True(CommonSaveData.HasQuestBeenCompleted(quest.QuestId));
            // Its reward is a cosmetic of the library, unlocked and saved.
            var cosmetic = quest.Options.UnlockedCosmetic.CosmeticId;
            Assert.NotNull(PrefabLibrary.Instance.GetCosmetic(cosmetic));
            Assert.True(CommonSaveData.IsCosmeticUnlocked(cosmetic));
        }

        /// <summary>A kick of the quest's ball over open ground into blue paint is the red team's goal, counted only for red's own Animo; the island's scoreboard shows it.</summary>
        [Fact]
        public void FootballGoalsAreCountedFromTheKicksPathAndShownOnTheScoreboard()
        {
            var (level, quest) = Open("Sports_Football");
            var football = (Quest.Quests.FootBallQuestBehaviour)quest;
            var grid = level.Grid;
            var characters = Join(level, quest);
            GameFixture.RunFrames(1, level.StepDelay); // the quest's start wait
            var scoreboard = quest.IslandController.GetComponentInChildren<IslandScoreboard>();
            // Each kicks from its marker along the row, away from the balls the volleyball court puts back near the middle.
            // Blue's kick into blue paint would take a goal from blue, who has none; red's is red's goal.
            foreach (var (kicker, dir, goals) in new[] { (characters[1], Vec2Int.Left, (0, 0)), (characters[0], Vec2Int.Right, (1, 0)) })
            {
                var paint = grid.FindObject(o => o.TypeId == TypeIds.BluePaint && o.IsOnGrid);
                foreach (var (obj, distance) in new GridObject[] { football.ActualBall, paint }.Zip(new[] { 1, 3 }))
                {
                    grid.RemoveFromGridImmediate(obj);
                    Assert.True(grid.PlaceOnImmediate(obj, new GridTransform(grid.GetSurfacePosition(kicker.Character.Cell + dir * distance), obj.Direction)));
                }
                Assert.True(kicker.Character.TryRotateImmediate(dir));
                characters.ForEach(c => c.Character.NextAction = c == kicker ? Actions.MoveForward : Actions.IdleTurn);
                GameFixture.RunFrames(1, level.StepDelay);
                GameFixture.RunFrames(1, 0.01f);
                Assert.Equal(goals, (football.NumRedGoals, football.NumBlueGoals));
                Assert.Equal(goals, (scoreboard.RedScore, scoreboard.BlueScore));
            }
            Assert.Equal(QuestStates.InProgress, quest.State);
            // The player lifts the Animo off: the attempt fails at the first and the markers come back as new objects; an Animo on each starts the next.
            level.Controller.RemoveObjectFromGridAndLevel(characters[0], true, isUserSource: true);
            Assert.Equal(QuestResults.Failed, quest.Result);
            level.Controller.RemoveObjectFromGridAndLevel(characters[1], true, isUserSource: true); // else its random steps may take a marker
            GameFixture.RunFrames(3, level.StepDelay);
            Join(level, quest);
            GameFixture.RunFrames(1, 0.01f);
            Assert.Equal(QuestStates.InProgress, quest.State);
            Assert.Equal(2, CommonSaveData.GetQuestAttempts(quest.QuestId));
            Assert.Empty(GameFixture.Exceptions);
        }

        /// <summary>An attempt's start puts back the quest's Autonimo where and as the island's grid has it, facing its way.</summary>
        [Theory]
        [InlineData("Cave_Torches")]
        [InlineData("Garden_Gift")]
        public void AnAttemptPutsBackTheAutonimoFacingAsAuthored(string questName)
        {
            var (level, quest) = Open(questName);
            var authored = (quest.QuestAsset is LightTorchesQuest torches ? torches.SelectedAutonimo : ((GiftFlowerToAutonimoQuest)quest.QuestAsset).SelectedAutonimo)
                .GetObject(quest.Island.OriginalGrid);
            authored.RotateImmediate(Vec2Int.Left);
            Join(level, quest);
            var actual = quest is LightTorchesQuestBehaviour lit ? lit.ActualAutonimo : ((GiftFlowerToAutonimoQuestBehaviour)quest).ActualAutonimo;
            Assert.Equal(QuestStates.InProgress, quest.State);
            Assert.Equal(authored.Transform, actual.Transform);
        }

        /// <summary>Left mid-attempt for the main island and entered again, the quest's island is its asset's again: an attempt starts with the quest's objects.</summary>
        [Theory]
        [InlineData("Cave_Torches")]
        [InlineData("Garden_Gift")]
        public void AQuestLeftMidAttemptStartsAgainOnReturn(string questName)
        {
            var (level, quest) = Open(questName);
            var characters = Join(level, quest);
            characters.ForEach(c => c.Character.NextAction = Actions.IdleTurn);
            GameFixture.RunFrames(2, level.StepDelay);
            var manager = LevelManager.Instance;
            foreach (var island in new[] { PrefabLibrary.Instance.MainIsland, quest.Island })
            {
                manager.OpenOverworld(island);
                manager.Anim_OnOverworldEnter();
            }
            GameFixture.RunFrames(1, 0.01f);
            quest = manager.Overworld.IslandController.GetQuestBehaviour(questName);
            Join(level, quest);
            Assert.Equal(QuestStates.InProgress, quest.State);
            Assert.Empty(GameFixture.Exceptions);
        }

        /// <summary>The volleyball court puts a ball back when the ball it tracks is not on the island's grid.</summary>
        [Fact]
        public void TheVolleyballCourtPutsBackAMissingBall()
        {
            var (level, quest) = Open("Sports_Volleyball");
            var court = (VolleyballQuestIslandController)quest.IslandController.QuestController;
            var balls = level.Grid.Objects.Count(o => o is BallObject);
            level.Controller.RemoveObjectFromGridAndLevel(court.SelectedBall.GetObject(level.Grid), true);
            // Set up as on an island whose grid no longer holds the authored ball.
            court.Initialize(quest.IslandController, quest.IslandController.QuestBehaviours);
            GameFixture.RunFrames(1, level.StepDelay);
            Assert.Equal(balls, level.Grid.Objects.Count(o => o is BallObject));
            Assert.Empty(GameFixture.Exceptions);
        }

        /// <summary>A flamethrower sprayed off the island's edge reaches no cell, so its fire never plays, and shows its miss.</summary>
        [Fact]
        public void AFlamethrowerSprayedOffTheEdgeShowsItsMiss()
        {
            var (level, _) = Open("Cave_Torches");
            var grid = level.Grid;
            var flamethrower = (FlamethrowerObject)grid.FindObject(o => o is FlamethrowerObject);
            var view = level.Controller.GetObjectBehaviour(flamethrower);
            var animator = Ui.Get<Animator>(view, "Animator");
            animator.runtimeAnimatorController = new RuntimeAnimatorController { parameters = new[] { new AnimatorControllerParameter { name = "DidUseMiss" } } };
            Ui.Set(view, "Anim_DidUseMiss", Animator.StringToHash("DidUseMiss"));
            var character = level.Controller.TryAddCharacterToGridAndLevel(1, new GridTransform(grid.GetSurfacePosition(new Vec2Int(0, 0)), Directions.Left)).Character;
            Assert.True(character.TryHoldImmediate(flamethrower));
            character.NextAction = Actions.UseItem;
            GameFixture.RunFrames(1, level.StepDelay);
            GameFixture.RunFrames(1, 0.01f);
            Assert.False(flamethrower.FindIssuedIntent<SprayFireIntent>().DidSucceed);
            Assert.True(animator.GetBool(Animator.StringToHash("DidUseMiss")));
        }

        /// <summary>The info panel's quest page lists the island's quests key quest first, locked until their quests are done, and shows who won one.</summary>
        [Fact]
        public void QuestListShowsTheIslandsQuestsAndTheirCompletion()
        {
            var (level, quest) = Open("Lava_Sparks");
            var ui = AnimoUI.Instance;
            var list = ui.InfoPanel.QuestListPage;
            var flags = new[] { "HasBeenCompletedBefore", "IsCompleted", "IsLocked", "IsKeyQuest" };
            var controller = new RuntimeAnimatorController { parameters = flags.Select(n => new AnimatorControllerParameter { name = n }).ToArray() };
            foreach (var element in list.QuestElements)
            {
                Ui.Get<Animator>(element, "Animator").runtimeAnimatorController = controller;
                System.Array.ForEach(flags, n => Ui.Set(element, "Anim_" + n, Animator.StringToHash(n)));
            }
            // The pointer released on the quest's bubble, once it is over its marker, opens it in the info panel.
            GameFixture.RunFrames(1);
            Ui.Click(Object.FindObjectOfType<QuestBubbleContainer>().QuestBubbles.Single(b => b.QuestBehaviour == quest && b.MarkerIndex == 0));
            GameFixture.RunFrames(2);
            Assert.Equal(Panels.Info, ui.CurrentPanel);
            bool Flag(int i, string name) => Ui.Get<Animator>(list.QuestElements[i], "Animator").GetBool(Animator.StringToHash(name));
            Assert.Equal(new[] { "Lava_Sparks", "Lava_Crossing" }, list.QuestElements.Take(2).Select(e => e.Quest.QuestId));
            Assert.False(list.QuestElements[2].IsShowing);
            Assert.True(Flag(0, "IsKeyQuest") && !Flag(0, "IsLocked") && !Flag(0, "IsCompleted"));
            Assert.True(Flag(1, "IsLocked") && !Flag(1, "IsKeyQuest"));

            var character = Play(level, quest, "->Crystal:MoveForward");
            GameFixture.RunFrames(1);
            Assert.True(Flag(0, "IsCompleted") && Flag(0, "HasBeenCompletedBefore") && !Flag(1, "IsLocked"));
            var icons = Ui.Get<Image[]>(list.QuestElements[0], "CompletedCharacterIcons");
            Assert.Equal(PrefabLibrary.Instance.Characters.Count, icons.Length);
            Assert.Equal(Enumerable.Range(1, icons.Length).Select(id => id == character.CharacterId), icons.Select(i => i.enabled));
            Assert.Empty(GameFixture.Exceptions);
        }
    }
}
