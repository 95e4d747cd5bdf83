using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.HeuristicAI;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.GridEditor;
using BrivoRo.Animo.Unity.UI;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    public class LevelEditorTests
    {
        private LevelManager _manager;
        private VoxelGrid Grid => _manager.Level.Grid;

        /// <summary>The main scene on the main island, its camera over the grid as the virtual camera would put it.</summary>
        private AnimoUI Open()
        {
            GameFixture.StartGame();
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            _manager = MainScene.Load();
            var ui = AnimoUI.Instance;
            GameFixture.RunFrames(2);
            // The island keeps playing; its Animo, spawned on a random cell, stands still on a cell the test leaves alone.
            foreach (var character in Grid.Characters)
            {
                character.ForceHeuristicBehaviour = true;
                character.HeuristicBehaviour = HeuristicBehaviours.Idle;
                Assert.True(character.TryMoveImmediate(new Vec2Int(2, 3)));
            }
            LookAt(_manager.Level);
            return ui;
        }

        private static void LookAt(Level level) => Ui.LookAt(level.View.GetCentre(), new Vector3(0, 30, -3));

        private void Point(Vec2Int cell, float nudge = 0, Level level = null) => Ui.Point(level ?? _manager.Level, cell, nudge);

        private void Click(Vec2Int cell, ButtonControl button = null) => Ui.Click(_manager.Level, cell, button);

        private static void Press(ButtonControl button) => Ui.Press(button);

        private static void Press(LevelEditorActions action) =>
            AnimoUI.Instance.GetComponentsInChildren<LevelEditorButton>(true).Single(b => b.Action == action).Button.onClick.Invoke();

        private GridObject At(Vec2Int cell) => Grid.GetObjectsAt(cell).FirstOrDefault();

        [Fact]
        public void ToolsChangeTheGridOnlyWhereAllowed()
        {
            var ui = Open();
            var editor = _manager.Editor;
            Assert.Equal(LevelTypes.MainIsland, _manager.Level.LevelType);
            // Once the camera's opening blend is over, W pans the view away from the camera, speeding up to its speed of a unit a second.
            var view = Object.FindObjectOfType<CameraTarget>().transform;
            GameFixture.RunFrames(50);
            var start = view.position;
            Keyboard.current.wKey.Press();
            GameFixture.RunFrames(25);
            Keyboard.current.wKey.Release();
            Assert.InRange(view.position.z - start.z, 0.1f, 0.5f);
            // Turning with Q and zooming with the scroll move the camera about the point it looks at, which stays put; the turn swings the
            // camera around that point, as far from it and seeing it at the same place on the screen.
            GameFixture.RunFrames(30);
            start = view.position;
            var camera = Camera.main;
            var (from, distance, seen) = (camera.transform.position, Vector3.Distance(camera.transform.position, start), camera.WorldToScreenPoint(start));
            Keyboard.current.qKey.Press();
            GameFixture.RunFrames(5);
            Keyboard.current.qKey.Release();
            Assert.True(Vector3.Distance(from, camera.transform.position) > 0.1f);
            Assert.Equal(distance, Vector3.Distance(camera.transform.position, start), 2);
            Assert.True(Vector3.Distance(seen, camera.WorldToScreenPoint(start)) < 1);
            // The zoom, held since the start, is reported as lingered on once it changes.
            var lingers = AnalyticsService.RecordedEvents.Count(e => e.Name == "zoomLinger");
            Mouse.current.scroll.SetValue(new Vector2(0, 1));
            GameFixture.RunFrames(1);
            Mouse.current.scroll.SetValue(Vector2.zero);
            GameFixture.RunFrames(20);
            Assert.True(Vector3.Distance(start, view.position) < 0.001f);
            Assert.Equal(lingers + 1, AnalyticsService.RecordedEvents.Count(e => e.Name == "zoomLinger"));
            LookAt(_manager.Level);

            ui.ToolBar.ToolButtons.Single(b => b.Tool == LevelEditorTools.Terrain).Button.onClick.Invoke();
            Click((6, 6));
            Assert.Equal(2, Grid.GetFloorHeight((6, 6)));
            var top = new Vec3Int(6, 2, 6);
            Assert.Equal(top, _manager.Level.View.WorldToGridPosition(_manager.Level.View.GridToWorldPosition(top)));
            Click((5, 8));
            Assert.Equal(0, Grid.GetFloorHeight((5, 8)));
            editor.MaxLevelHeight = 2;
            Click((6, 6));
            Assert.Equal(2, Grid.GetFloorHeight((6, 6)));
            Click((6, 6), Mouse.current.rightButton);
            Assert.Equal(1, Grid.GetFloorHeight((6, 6)));
            // A right drag pans the view; its press and release are no click on the cell where it began.
            start = view.position;
            Point((6, 6));
            Mouse.current.rightButton.Press();
            Point((6, 6), 1);
            Point((6, 6), 12);
            Point((6, 6), 30);
            Mouse.current.rightButton.Release();
            GameFixture.RunFrames(1);
            Assert.NotEqual(start, view.position);
            Assert.Equal(1, Grid.GetFloorHeight((6, 6)));
            Click((5, 9), Mouse.current.rightButton);
            Assert.Equal(0, Grid.GetFloorHeight((5, 9)));
            // An open panel's blocker takes a click beside it: the grid keeps its cells and its selection.
            ui.SettingsButton.Button.onClick.Invoke();
            Click((6, 6));
            Assert.Equal(1, Grid.GetFloorHeight((6, 6)));
            ui.SettingsButton.Button.onClick.Invoke();

            ui.ItemBar.ItemBoxes[0].Button.onClick.Invoke();
            Assert.Equal(LevelEditorTools.Item, editor.CurrentToolType);
            editor.ItemTool.SetItemAtCurrentSlot(new ItemVariantId(TypeIds.Cactus, 0));
            Click((4, 4));
            Assert.Equal(TypeIds.Cactus, At((4, 4))?.TypeId);
            var autonimo = Grid.Characters.Single();
            Click(autonimo.Cell);
            Click((0, 0));
            Assert.Equal(2, Grid.Objects.Count(o => o.TypeId == TypeIds.Cactus));
            Assert.Null(At((0, 0)));
            Click((4, 4), Mouse.current.rightButton);
            Assert.Null(At((4, 4)));
            Click((9, 7), Mouse.current.rightButton);
            Assert.Equal(TypeIds.NpcObstacle, At((9, 7))?.TypeId);

            ui.ToolBar.ToolButtons.Single(b => b.Tool == LevelEditorTools.Select).Button.onClick.Invoke();
            var bat = At((5, 2));
            // A click selects at its release and lifts nothing; a second click on the selection focuses the camera on it.
            Point((5, 2));
            Mouse.current.press.Press();
            GameFixture.RunFrames(1);
            Assert.False(editor.Dragger.IsDragging);
            Mouse.current.press.Release();
            GameFixture.RunFrames(1);
            Assert.Same(bat, editor.GridSelection.CurrentGridObject);
            // The first click also unlocks the bat's item, which carries the view to it; a pan lets it go, and the second click comes
            // once the view is at rest.
            Press(Keyboard.current.wKey);
            GameFixture.RunFrames(30);
            Assert.Null(Ui.Get<Transform>(view.GetComponent<CameraTarget>(), "_followTarget"));
            Click((5, 2));
            Assert.Same(editor.GridSelection.CurrentBehaviour.CameraPivotAnchor, Ui.Get<Transform>(view.GetComponent<CameraTarget>(), "_followTarget"));
            ui.SettingsButton.Button.onClick.Invoke();
            Click((7, 2));
            Assert.Same(bat, editor.GridSelection.CurrentGridObject);
            ui.SettingsButton.Button.onClick.Invoke();
            var direction = bat.Direction;
            Press(LevelEditorActions.RotateSelectionClockwise);
            Assert.Equal(Directions.Right, bat.Direction);
            Press(LevelEditorActions.RotateSelectionCounterClockwise);
            Assert.Equal(direction, bat.Direction);
            Press(Keyboard.current.deleteKey);
            Assert.False(bat.IsOnGrid);
            Assert.Null(editor.GridSelection.CurrentGridObject);

            var shovel = At((7, 2));
            // A press held still lifts the object once held for the hold time, and the release drops it.
            Point((7, 2));
            Mouse.current.press.Press();
            GameFixture.RunFrames(15);
            Assert.False(editor.Dragger.IsDragging);
            GameFixture.RunFrames(10);
            Assert.True(editor.Dragger.IsDragging);
            Mouse.current.press.Release();
            GameFixture.RunFrames(1);
            Assert.False(editor.Dragger.IsDragging);
            Assert.Same(shovel, At((7, 2)));
            // Seen low from in front, the pointer over the lowered 5,9 passes just above 5,8, lowered too, where only a block of another level would meet it.
            Ui.LookAt(_manager.Level.View.CellToWorldGroundPosition((5, 9), GroundCoordinateTypes.Floor), new Vector3(0, 5, -10));
            // A move of a few pixels is no drag yet; one past the slop of a tenth of an inch lifts the object.
            Point((7, 2));
            Mouse.current.press.Press();
            Point((7, 2), 1);
            Point((7, 2), 5);
            Assert.False(editor.Dragger.IsDragging);
            Point((7, 2), 10);
            Assert.True(editor.Dragger.IsDragging);
            // Only rotation applies while dragging: a delete is ignored, and the drag goes on.
            Press(Keyboard.current.deleteKey);
            Assert.DoesNotContain(GameFixture.Exceptions, e => e.Contains(nameof(System.ArgumentOutOfRangeException)));
            Assert.True(editor.Dragger.IsDragging);
            // The drag's last move ends on 5,9; the release, frames later, drops the shovel there.
            Point((5, 9));
            Mouse.current.press.Release();
            GameFixture.RunFrames(1);
            Assert.False(editor.Dragger.IsDragging);
            Assert.Equal(new Vec2Int(5, 9), shovel.Cell);
            Assert.Same(shovel, At((5, 9)));
            Assert.Null(At((7, 2)));
            LookAt(_manager.Level);
            // On the cell it shares with the shovel, a click selects the Autonimo, and a second one goes on to the shovel.
            editor.Dragger.OnDragStarted(shovel);
            editor.Dragger.OnDragUpdated(autonimo.Cell.ToSurface(Grid));
            editor.Dragger.OnDragCompleted();
            Assert.Equal(autonimo.Cell, shovel.Cell);
            Click(autonimo.Cell);
            Assert.Same(autonimo, editor.GridSelection.CurrentGridObject);
            Click(autonimo.Cell);
            Assert.Same(shovel, editor.GridSelection.CurrentGridObject);
            Press(Keyboard.current.wKey); // lets go of the view, which the clicks carried to the shovel
            GameFixture.RunFrames(30);
            LookAt(_manager.Level);

            ui.ToolBar.ToolButtons.Single(b => b.Tool == LevelEditorTools.Character).Button.onClick.Invoke();
            Assert.Equal(LevelEditorTools.Select, editor.CurrentToolType);
            var ember = PrefabLibrary.Instance.Characters[1].Id;
            CommonSaveData.SetCharacterUnlocked(ember, true);
            ui.ToolBar.ToolButtons.Single(b => b.Tool == LevelEditorTools.Character).Button.onClick.Invoke();
            Assert.Equal(ember, editor.CharacterTool.CharacterIdToPlace);
            Click((4, 5));
            var placed = Assert.IsType<CharacterObject>(At((4, 5)));
            Assert.Equal(ember, placed.CharacterId);
            Assert.Equal(LevelEditorTools.Select, editor.CurrentToolType);
            Assert.Same(placed, editor.GridSelection.CurrentGridObject);
            UIState.Instance.IsErasingAnimoEnabled = false;
            Press(Keyboard.current.deleteKey);
            Assert.True(placed.IsOnGrid);
            UIState.Instance.IsErasingAnimoEnabled = true;
            Press(Keyboard.current.deleteKey);
            Assert.False(placed.IsOnGrid);
        }

        [Fact]
        public void AFlungViewCoastsAsFarAtAnyFrameRate()
        {
            Open();
            var rig = _manager.Editor.CameraRotationRoot;
            // A quick drag beside the island, turning the view at its top speed, lets it go to coast on until it stops.
            float Fling(float deltaTime)
            {
                Mouse.current.position.SetValue(new Vector2(50, 50));
                GameFixture.RunFrames(1, deltaTime);
                Mouse.current.press.Press();
                foreach (var x in new[] { 51f, 80f, 20000f, 40000f })
                {
                    Mouse.current.position.SetValue(new Vector2(x, 50));
                    GameFixture.RunFrames(1, deltaTime);
                }
                Mouse.current.press.Release();
                var turned = 0f;
                for (var last = rig.forward; ; last = rig.forward)
                {
                    GameFixture.RunFrames(1, deltaTime);
                    var step = System.MathF.Abs(System.MathF.Atan2(last.x * rig.forward.z - last.z * rig.forward.x, Vector3.Dot(last, rig.forward)));
                    if (step == 0)
                        return turned;
                    turned += step * Mathf.Rad2Deg;
                }
            }
            var at60 = Fling(1 / 60f);
            Assert.True(at60 > 90);
            Assert.InRange(Fling(1 / 240f), at60 * 0.9f, at60 * 1.1f);
        }

        [Fact]
        public void AClickOnACloudInTheOverviewOpensThatCloud()
        {
            var ui = Open();
            ui.CloudButton.Button.onClick.Invoke();
            _manager.Anim_OnCloudEnter();
            Assert.Equal(LevelManagerModes.MultiCloud, _manager.Mode);
            var cloud = _manager.TrainingCloud.CloudLevels[2].Level;
            LookAt(cloud);
            Point((6, 6), level: cloud);
            Press(Mouse.current.press);
            Assert.Equal(LevelManagerModes.TrainingCloud, _manager.Mode);
            Assert.Equal(2, _manager.TrainingCloud.CurrentIndex);
        }

        [Fact]
        public void TheContextMenuFollowsItsObjectAndClosesOnce()
        {
            Open();
            var normal = new GameObject("Normal");
            var locked = new GameObject("Locked");
            var menu = Ui.Make<GridContextMenu>("Menu", AnimoUI.Instance.transform, false, ("RewardNormal", normal), ("RewardLocked", locked),
                ("TrainButton", new GameObject("Train").AddComponent<Button>()), ("ViewTrainingButton", new GameObject("View").AddComponent<Button>()));
            var closed = 0;
            menu.Closed += () => closed++;
            var target = _manager.Level.View.CellToWorldGroundPosition((3, 3), GroundCoordinateTypes.Floor);
            menu.Open(() => target);
            GameFixture.RunFrames(1);
            var shown = menu.transform.localPosition;
            target = _manager.Level.View.CellToWorldGroundPosition((8, 8), GroundCoordinateTypes.Floor);
            GameFixture.RunFrames(1);
            Assert.NotEqual(shown, menu.transform.localPosition);
            menu.CanEditRewards = false;
            Assert.True(locked.activeSelf && !normal.activeSelf);
            menu.ToggleTrainingButtons(true);
            Assert.True(menu.ViewTrainingButton.gameObject.activeSelf && !menu.TrainButton.gameObject.activeSelf);
            menu.Close();
            menu.Close();
            Assert.Equal(1, closed);
            Assert.False(menu.gameObject.activeSelf);
        }
    }
}
