/*
 * Nature tab of the character panel, with Vision, Network and Actions pages chosen through
 * CurrentPage. Each frame it passes the page to the animator, shows the selected character's
 * vision and network sprites, and fills the affinity buttons from the agent's compass sensor
 * configs. Without a character asset or agent record the update stops early, and the displays keep
 * their previous content.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class NaturePanel : CharacterPanelTab
    {
        public override CharacterPanelTabs Tab => CharacterPanelTabs.Nature;

        [Header("State")]
        public NaturePages CurrentPage = NaturePages.Vision;

        [Header("Animator")]
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_NaturePage;

        [Header("Vision")]
        public Image VisionImage;
        public List<CompassButton> AffinityButtons;
        
        [Header("Network")]
        public Image NetworkImage;

        [Header("Actions")]
        public List<CharacterActionButton> ActionButtons = new List<CharacterActionButton>();


        private void Update()
        {
            Animator.TrySetInteger(Anim_NaturePage, (int)CurrentPage);

            var characterAsset = PrefabLibrary.Instance.GetCharacterAsset(AnimoUI.SelectedCharacterId);
            if (characterAsset == null) return;

            if (VisionImage) VisionImage.sprite = characterAsset.VisionSprite;
            if (NetworkImage) NetworkImage.sprite = characterAsset.CharacterNetwork.NetworkSprite;

            var agentData = AnimoSystem.Database.Agents.Get(AnimoUI.SelectedCharacterId);
            if (agentData == null) return;

            for (var i = 0; i < AffinityButtons.Count; i++)
            {
                var compassButton = AffinityButtons[i];
                // Button i shows compass sensor config i; a missing config clears the button.
                var compass = agentData.GetCompassSensorConfig(i);

                if (compass != null)
                {
                    compass.TryGetIntOption("CompassTypeId", out var typeId, -1);
                    compass.TryGetIntOption("CompassVariantId", out var variantId, 0);
                    compass.TryGetBoolOption("IgnoreCompassVariantId", out var ignoreVariant, true);

                    // Returning here, rather than continuing, leaves the later affinity buttons as
                    // they were for this frame.
                    if (typeId == -1)
                    {
                        Debug.LogError("Invalid compass typeId property");
                        return;
                    }

                    // When ignoreVariant is true the variant index is forced to 0; for example,
                    // type 3 with variant 2 keeps variant 2 only if ignoreVariant is false.
                    var id = new ItemVariantId((TypeIds)typeId, ignoreVariant ? 0 : variantId);

                    compassButton.SetData(id, i);
                }
                else
                {
                    compassButton.SetData(null, i);
                }
            }
        }
    }
}
