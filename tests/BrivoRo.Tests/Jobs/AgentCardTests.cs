/*
 * Builds an AgentInfoBlock from loose objects wired up by Ui.Make and checks it against an agent
 * from the loaded main scene. Open fills the card's texts, icon and buttons from the agent id, and
 * sets the reward alert according to whether the agent has rewards. Close(false) blanks the card,
 * and a plain Close() then destroys it after a frame.
 */
using System.Linq;
using BrivoRo.Animo.Game.UI;
using BrivoRo.Animo.Rewards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    public class AgentCardTests
    {
        [Fact]
        public void ACardFillsFromTheAgentIdAndBlanksOnClose()
        {
            GameFixture.StartGame();
            var manager = MainScene.Load();
            GameFixture.RunFrames(2);
            // Any character on the loaded level's grid gives a real id that has a saved name and a
            // character asset.
            var id = manager.Level.Grid.Characters.First().CharacterId;
            var training = new GameObject("Training");
            var card = Ui.Make<AgentInfoBlock>("Card", null, true, ("TrainingIndicator", training), ("NameText", Text("Name")), ("StatusText", Text("Status")),
                ("CharacterIcon", new GameObject("Icon").AddComponent<Image>()), ("RewardAlert", new GameObject("Alert").AddComponent<Image>()),
                ("LocateButton", new GameObject("Locate").AddComponent<Button>()), ("RecallButton", new GameObject("Recall").AddComponent<Button>()));

            card.Open(id);
            Assert.Equal(id, card.AgentId);
            Assert.Equal(CommonSaveData.GetCharacterName(id), card.NameText.text);
            Assert.NotEmpty(card.NameText.text);
            Assert.Equal(manager.Overworld.CurrentIslandAsset.SaveId, card.StatusText.text);
            Assert.Same(PrefabLibrary.Instance.GetCharacterAsset(id).Icon, card.CharacterIcon.sprite);
            Assert.True(card.LocateButton.gameObject.activeSelf);
            Assert.True(card.RecallButton.gameObject.activeSelf);
            Assert.False(training.activeSelf);
            // The alert shows while the agent has no rewards; after a reward is added, reopening
            // hides it, so Open works the alert out each time it runs.
            Assert.True(card.RewardAlert.gameObject.activeSelf);

            AnimoSystem.Database.Agents.Get(id).CurrentRewards.Add(new RewardFunction());
            card.Open(id);
            Assert.False(card.RewardAlert.gameObject.activeSelf);

            // Close(false) blanks the fields and sets AgentId to 0 but keeps the object; Close()
            // then removes it, which Unity's destroyed-object check sees one frame later.
            card.Close(false);
            Assert.Equal(0, card.AgentId);
            Assert.Equal("", card.NameText.text);
            Assert.Equal("", card.StatusText.text);
            Assert.Null(card.CharacterIcon.sprite);
            card.Close();
            GameFixture.RunFrames(1);
            Assert.False(card);
        }

        private static TextMeshProUGUI Text(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();
    }
}
