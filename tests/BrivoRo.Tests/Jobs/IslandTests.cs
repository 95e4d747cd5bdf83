using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.HeuristicAI;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Jobs 3 (play an island) and 4 (move between places), through the main scene's LevelManager.</summary>
    public class IslandTests
    {
        /// <summary>A requested island opens when the transition's animator event arrives, as in the scene.</summary>
        private static Level GoTo(LevelManager manager, IslandAsset island)
        {
            manager.OpenOverworld(island);
            manager.Anim_OnOverworldEnter();
            return manager.Level;
        }

        [Fact]
        public void IslandTurnsStepTheGridAnimoActAndViewsFollow()
        {
            GameFixture.StartGame();
            var manager = MainScene.Load(true);
            var level = manager.Level;
            Assert.Same(PrefabLibrary.Instance.MainIsland, manager.Overworld.CurrentIslandAsset);
            var grid = level.Grid;
            Assert.True(level.IsPlaying);
            var intro = grid.GetCharacter(PrefabLibrary.Instance.IntroCharacter.Id);
            Assert.NotNull(intro);
            MainScene.MoveToCentre(intro);

            // A husk left to its idle heuristic stands by; fire is set to the tree; the intro Animo acts at random.
            var from = grid.CanPlace(new CharacterObject(), new Vec2Int(6, 3)) ? new Vec2Int(6, 3) : new Vec2Int(7, 5);
            var idler = new CharacterObject(-1, 1) { ForceHeuristicBehaviour = true, HeuristicBehaviour = HeuristicBehaviours.Idle };
            Assert.NotNull(level.Controller.TryAddItemToGridAndLevel(idler, new GridTransform(grid.GetSurfacePosition(from), Directions.Forward)));
            var tree = grid.GetObjectAt<TreeObject>(new Vec2Int(3, 3));
            Assert.NotNull(level.Controller.TryAddItemToGridAndLevel(new FireObject(), tree.Transform));
            var treeView = level.Controller.GetObjectBehaviour(tree);

            GameFixture.RunFrames(1, level.StepDelay);
            Assert.Equal(grid.SimulationRunner.StepCount, level.StepCount + 1);
            Assert.Equal(from, idler.Cell);
            Assert.Equal(CharacterObject.Actions.IdleTurn, idler.ActionTaken);
            Assert.NotNull(intro.NextAction); // no model: a random pick for the next turn
            // Then it stands by, so nothing it pushes or throws is still on its way when the views are checked.
            (intro.ForceHeuristicBehaviour, intro.HeuristicBehaviour) = (true, HeuristicBehaviours.Idle);

            GameFixture.RunFrames(new TreeInfo().MaximumBurnAmount, level.StepDelay);
            Assert.True(tree.IsDestroyed);
            GameFixture.RunFrames(1, 0.01f);
            Assert.False(treeView);
            foreach (var obj in grid.Objects)
            {
                var view = level.Controller.GetObjectBehaviour(obj);
                Assert.NotNull(view);
                if (obj is not CharacterObject && obj.IsOnGrid)
                {
                    Assert.Equal(level.View.GridToWorldPosition(obj.Position), view.transform.position);
                }
            }
            Assert.Null(level.Controller.GetObjectBehaviour(tree));

            // A shovel set on the pond's deep water sinks as it lands: it is not placed, and no view of it is left.
            var views = Object.FindObjectsByType<GridObjectBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length;
            var deep = Sim.Cells(grid).First(c => grid.GetGroundMaterialAt(c) == GroundMaterials.DeepWater && grid.CanPlace(TypeIds.Shovel, c));
            Assert.Null(level.Controller.TryAddItemToGridAndLevel(new ItemVariantId(TypeIds.Shovel), deep.ToSurfaceTransform(grid), true));
            GameFixture.RunFrames(1, 0.01f);
            Assert.Equal(views, Object.FindObjectsByType<GridObjectBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length);
        }
    
        [Fact]
        public void ModesSwitchAndIslandsLoadFromAssetsAndSaveOnClose()
        {
            GameFixture.StartGame();
            var manager = MainScene.Load();
            var library = PrefabLibrary.Instance;
            Assert.Equal(LevelManagerModes.Overworld, manager.Mode);
            Assert.Same(library.TutorialIsland, manager.Overworld.CurrentIslandAsset);
            var ui = AnimoUI.Instance;
            var (toMap, toCloud, back) = (ui.MapButton.Button, ui.CloudButton.Button, ui.ReturnToIslandButton.Button);

            // Garden island from its asset: its grid, its controller and one behaviour per quest.
            var garden = library.GetIsland("GardenIsland");
            var level = GoTo(manager, garden);
            Assert.Equal(garden.OriginalGrid.Objects.Count, level.Grid.Objects.Count);
            Assert.Equal(garden.QuestAssets.Length, manager.Overworld.IslandController.QuestBehaviours.Count);
            var crystal = level.Grid.FindObject(o => o is CrystalObject);
            level.Controller.RemoveObjectFromGridAndLevel(crystal, true);
            // A first visit's discovery, once the intro and its dialogue end, marks the island's key items, each with its effect.
            manager.Overworld.IslandController.EnableInteraction();
            GameFixture.RunUntil(() =>
            {
                (ui.DialogueBox.IsShowing ? ui.DialogueBox : ui.SecondaryDialogueBox).DialogueButton.onClick.Invoke();
                return manager.DialogueManager.CurrentDialogue == null;
            });
            GameFixture.RunFrames(2);
            Assert.NotEmpty(manager.Overworld.IslandController.HighlightedItems);
            Assert.Equal(manager.Overworld.IslandController.HighlightedItems.Count, manager.Editor.DiscoverEffectParent.GetComponentsInChildren<DiscoverObjectEffect>().Length);
            Assert.DoesNotContain(GameFixture.Exceptions, e => e.Contains(nameof(LevelEditor)));

            toMap.onClick.Invoke();
            Assert.Equal(LevelManagerModes.Overworld, manager.Mode); // until the transition's event
            manager.Anim_OnMapEnter();
            Assert.Equal(LevelManagerModes.WorldMap, manager.Mode);
            Assert.Null(manager.Level);
            Assert.False(manager.Overworld.IsOpen);
            Assert.False(level.IsOpen);
            Assert.Null(AnimoSystem.Database.Levels.Get("GardenIsland").SavedGrid.GetObjectById(crystal.InstanceId));

            toCloud.onClick.Invoke();
            manager.Anim_OnCloudEnter();
            Assert.Equal(LevelManagerModes.MultiCloud, manager.Mode);
            manager.OpenCloud(1); // between clouds the switch is immediate
            Assert.Equal(LevelManagerModes.TrainingCloud, manager.Mode);
            Assert.Same(manager.TrainingCloud.CloudLevels[1].Level, manager.Level);

            back.onClick.Invoke();
            manager.Anim_OnOverworldEnter();
            Assert.Same(level, manager.Level);
            Assert.True(manager.Overworld.IsOpen && level.IsPlaying);

            // The main island is read back from its saved level; quest islands start again from their asset.
            var main = GoTo(manager, library.MainIsland).Grid;
            var mainCrystal = main.FindObject(o => o is CrystalObject);
            manager.Level.Controller.RemoveObjectFromGridAndLevel(mainCrystal, true);
            Assert.Equal(garden.OriginalGrid.Objects.Count, GoTo(manager, garden).Grid.Objects.Count);
            Assert.Null(GoTo(manager, library.MainIsland).Grid.GetObjectById(mainCrystal.InstanceId));
            Assert.Equal(main.Objects.Count, manager.Level.Grid.Objects.Count);

            // A scene with fewer clouds than the library counts keeps them, and only logs the error.
            var fewer = Ui.Make<TrainingCloud>("Clouds", null, true, ("CloudLevels", manager.TrainingCloud.CloudLevels.Take(2).ToList()));
            Assert.Equal(2, fewer.CloudLevels.Count);
            Assert.DoesNotContain(GameFixture.Exceptions, e => e.Contains(nameof(TrainingCloud)));
            Object.Destroy(fewer.gameObject);
        }

        [Fact]
        public void OnTheMapThePointerReleasedOnADioramaOpensItsIslandOrTheDemoPopUpAndOnTheHintPlaysIt()
        {
            GameFixture.StartGame();
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            CommonSaveData.SetVisitedIsland("GardenIsland"); // the other islands are on the map from here on
            var manager = MainScene.Load();
            var (ui, map, dialogues) = (AnimoUI.Instance, manager.WorldMap, manager.DialogueManager);
            void Talk() => GameFixture.RunUntil(() =>
            {
                dialogues.MoveNext();
                GameFixture.RunFrames(2);
                return dialogues.CurrentDialogue == null;
            });
            void Press(Vector2 screen)
            {
                Mouse.current.position.SetValue(screen);
                Mouse.current.press.Press();
                GameFixture.RunFrames(1);
                Mouse.current.press.Release();
                GameFixture.RunFrames(2);
            }
            // As the camera rig turns to the map's pivot when the map opens: looking at it from in front.
            void Release(Component target)
            {
                Ui.LookAt(map.CameraPivotTarget.position, new Vector3(0, 0, -30));
                Press(map.RaycastCamera.WorldToScreenPoint(target.transform.position));
            }
            IslandDiorama Diorama(string island) => map.GetComponentsInChildren<IslandDiorama>().Single(d => d.Island.SaveId == island);
            GameFixture.RunFrames(2);
            // With the island open, the map is out of sight wherever the pointer is released, by the camera at rest or turned to the island.
            foreach (var turnedToIsland in new[] { false, true })
            {
                if (turnedToIsland)
                {
                    Ui.LookAt(manager.Level.View.GetCentre(), new Vector3(0, 30, -3));
                }
                for (var x = 0.1f; x < 1; x += 0.2f)
                {
                    for (var y = 0.1f; y < 1; y += 0.2f)
                    {
                        Press(new Vector2(x * Screen.width, y * Screen.height));
                        Assert.Null(map.HoveredDiorama);
                    }
                }
            }
            GameFixture.RunFrames(10);
            Assert.Equal(LevelManagerModes.Overworld, manager.Mode);
            Assert.Same(PrefabLibrary.Instance.MainIsland, manager.Overworld.CurrentIslandAsset);
            Assert.Null(dialogues.CurrentDialogue);
            ui.MapButton.Button.onClick.Invoke();
            manager.Anim_OnMapEnter();
            Talk();
            // The view's blend to the map's pivot, which carries the camera, takes a second.
            GameFixture.RunFrames(50);

            Release(map.HintCollider);
            Assert.NotNull(dialogues.CurrentDialogue);
            Talk();
            Assert.False(ui.DemoModePopup.activeSelf);
            Release(Diorama("SportsIsland"));
            Assert.True(ui.DemoModePopup.activeSelf);
            ui.DemoModePopup.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.False(ui.DemoModePopup.activeSelf);
            // An open island's diorama eases its weight in the map camera's target group by its rate once a frame.
            var garden = Diorama("GardenIsland");
            garden.TargetGroup = Ui.Make<Cinemachine.CinemachineTargetGroup>("Group");
            GameFixture.RunFrames(1);
            var weight = garden.TargetGroup.m_Targets.Single().weight;
            GameFixture.RunFrames(1);
            Assert.Equal(Mathf.Lerp(weight, 1, garden.LerpRate), garden.TargetGroup.m_Targets.Single().weight, 4);
            // Released twice while its click plays, it switches to its island once.
            map.PostClickDelaySecs = 0.5f;
            Release(garden);
            Release(garden);
            GameFixture.RunFrames(30);
            manager.Anim_OnOverworldEnter();
            Assert.Same(garden.Island, manager.Overworld.CurrentIslandAsset);
            Assert.DoesNotContain(GameFixture.Exceptions, e => e.Contains(nameof(WorldMap)));
        }

        [Fact]
        public void AnAnimoPlacedOnAQuestIslandIsTakenOffTheQuestIslandItWasOn()
        {
            GameFixture.StartGame();
            var manager = MainScene.Load(true);
            var pip = PrefabLibrary.Instance.IntroCharacter.Id;
            foreach (var id in new[] { "GardenIsland", "DogIsland" })
            {
                // As the character tool places it on a quest island.
                var grid = GoTo(manager, PrefabLibrary.Instance.GetIsland(id)).Grid;
                manager.RemoveAgentFromIsland(pip);
                var cell = Sim.Cells(grid).First(c => grid.CanPlace(new CharacterObject(), c));
                Assert.NotNull(manager.Level.Controller.TryAddCharacterToGridAndLevel(pip, cell.ToSurfaceTransform(grid), true));
                // Taken off again while only the open island's live grid holds it, as the tool does before placing it anew.
                manager.RemoveAgentFromIsland(pip);
                Assert.Null(grid.GetCharacter(pip));
                Assert.NotNull(manager.Level.Controller.TryAddCharacterToGridAndLevel(pip, cell.ToSurfaceTransform(grid), true));
            }
            // The character tool's click on another quest island's tile taken by its Autonimo leaves it where it is.
            var garden = GoTo(manager, PrefabLibrary.Instance.GetIsland("GardenIsland"));
            manager.Editor.SetTool(LevelEditorTools.Character);
            manager.Editor.CharacterTool.CharacterIdToPlace = pip;
            GameFixture.RunFrames(50); // the view's blend to the island
            Ui.LookAt(garden.View.GetCentre(), new Vector3(0, 30, -3));
            Ui.Click(garden, garden.Grid.Characters.Single().Cell);
            Assert.Null(garden.Grid.GetCharacter(pip));
            Assert.Equal(pip, manager.Editor.CharacterTool.CharacterIdToPlace);
            GoTo(manager, PrefabLibrary.Instance.MainIsland);
            Assert.Null(AnimoSystem.Database.Levels.Get("GardenIsland").SavedGrid.GetCharacter(pip));
            Assert.NotNull(AnimoSystem.Database.Levels.Get("DogIsland").SavedGrid.GetCharacter(pip));
        }
    }
}
