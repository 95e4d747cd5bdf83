using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using BrivoRo.Tests.Jobs;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace BrivoRo.Tests.Training
{
    /// <summary>Job 7: the training bar's wiggle, speed, reset and play/pause buttons on the open cloud.</summary>
    public class CloudButtonsTests
    {
        [Fact]
        public void WiggleSpeedResetAndPlayPauseDriveTheCloud()
        {
            GameFixture.StartGame();
            var manager = MainScene.Load(afterTutorial: true);
            var ui = AnimoUI.Instance;
            GameFixture.RunFrames(2);
            var arrived = false;
            manager.Editor.CameraController.BlendCompleted += () => arrived = true;
            manager.OpenCloud(0);
            manager.Anim_OnCloudEnter();
            GameFixture.RunFrames(1);
            var cloud = manager.TrainingCloud.CurrentCloud;
            var grid = cloud.Level.Grid;
            var free = Sim.Cells(grid).Where(c => grid.CanPlace(TypeIds.Crystal, c)).ToList();
            var row = free.Where(c => c.Z == grid.CentreCell.Z).OrderBy(c => c.X).TakeLast(3).ToList();
            var crystal = cloud.Level.Controller.TryAddItemToGridAndLevel(new ItemVariantId(TypeIds.Crystal, 0), row[0].ToSurfaceTransform(grid));
            // The player drags it along a row to the cloud's edge and releases it over the next cloud: it stays on a cell of the
            // open cloud that the pointer crossed, not on the one with the next cloud's coordinates.
            GameFixture.RunUntil(() => arrived); // the view, which carries the camera, comes to the cloud
            Ui.LookAt(cloud.Level.View.CellToWorldGroundPosition(row[1], GroundCoordinateTypes.Floor), new Vector3(0, 12, -4));
            Ui.Point(cloud.Level, row[0]);
            Mouse.current.press.Press();
            Ui.Point(cloud.Level, row[0], 12);
            row.ForEach(c => Ui.Point(cloud.Level, c, 1));
            Ui.Point(manager.TrainingCloud.CloudLevels[1].Level, new Vec2Int(1, grid.CentreCell.Z), 1);
            Mouse.current.press.Release();
            GameFixture.RunFrames(1);
            Assert.Contains(crystal.GridObject.Cell, row);
            Assert.Same(crystal.GridObject, grid.GetObjectAt(crystal.GridObject.Cell));
            var id = PrefabLibrary.Instance.IntroCharacter.Id;
            cloud.Level.Controller.TryAddCharacterToGridAndLevel(id, free[^1].ToSurfaceTransform(grid));
            AnimoSystem.Database.Agents.Get(id).CurrentRewards.Add(new RewardFunction { Reward = CrystalRewards.Collect, RewardAmount = RewardAmounts.Large });
            var bar = ui.TrainingSettingsBar;

            Ui.Choose(bar.CharacterWiggleButton, 1);
            Ui.Choose(bar.BlockWiggleButton, 2);
            Ui.Choose(bar.ItemWiggleButton, 1);
            Assert.Equal(new Wiggle(0.25f, 1), cloud.LevelData.CharacterWiggle);
            Assert.Equal(new Wiggle(0.5f, 2), cloud.LevelData.BlockWiggle);
            Assert.Equal(new Wiggle(0.25f, 1), cloud.LevelData.ObjectWiggle);
            Assert.Equal(2, bar.BlockWiggleButton.SelectedOption);

            var play = bar.PlayPauseButton;
            Assert.True(play.IsPlayButton);
            Assert.Null(play.WarningText);
            play.Button.onClick.Invoke();
            var sessions = TrainingSessionManager.Instance;
            // The session's cloud plays from the saved level (with the wiggles chosen), unwiggled in its first episode.
            GameFixture.RunUntil(() => cloud.Level.IsPlaying, seconds: 20);
            var saved = AnimoSystem.Database.Levels.Get(cloud.LevelId);
            Assert.Equal(new Wiggle(0.5f, 2), saved.BlockWiggle);
            Assert.Equal(saved.SavedGrid.ToJson(), cloud.Grid.ToJson());
            GameFixture.RunUntil(() => sessions.GetSessionOnCloud(0)?.State == TrainingSession.States.Training, seconds: 20);
            GameFixture.RunFrames(1);
            Assert.False(play.IsPlayButton);
            // A wiggle click while playing opens nothing.
            bar.BlockWiggleButton.Button.onClick.Invoke();
            Assert.Null(ui.SelectorPopUp.Source);

            // Speed: at 4x a 0.25 s frame lasts one step delay, at 1x four frames do.
            var steps = cloud.Level.StepCount;
            GameFixture.RunFrames(4, 0.25f);
            Assert.Equal(steps + 1, cloud.Level.StepCount);
            Ui.Choose(bar.SpeedButton, 2);
            Assert.Equal(4f, manager.Editor.CloudSpeed);
            steps = cloud.Level.StepCount;
            GameFixture.RunFrames(4, 0.25f);
            Assert.Equal(4f, Time.timeScale);
            Assert.InRange(cloud.Level.StepCount - steps, 3, 4);

            // Reset: the click raises the cloud's reset flag; its reset animation then rebuilds the level from the saved
            // one, wiggled (blocks of a whole cloud: some floor surely moves), leaving the saved grid as it was.
            var savedJson = saved.SavedGrid.ToJson();
            bar.ResetButton.Button.onClick.Invoke();
            Assert.True(cloud.HasEndConditionBeenMet);
            cloud.PerformReset();
            Assert.False(cloud.HasEndConditionBeenMet);
            Assert.Equal(-1, cloud.Level.StepCount);
            Assert.NotEqual(savedJson, cloud.Grid.ToJson());
            Assert.Equal(savedJson, cloud.LevelData.SavedGrid.ToJson());

            play.Button.onClick.Invoke();
            GameFixture.RunUntil(() => sessions.GetSessionOnCloud(0) == null, seconds: 10);
            GameFixture.RunFrames(1);
            Assert.False(cloud.Level.IsPlaying);
            Assert.True(play.IsPlayButton);
            Assert.Equal(savedJson, cloud.Grid.ToJson());
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(GameFixture.Exceptions);
        }
    }
}
