using I2.Loc;
using TMPro;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class TopicPage : MonoBehaviour
{
    public LocalizedString TitleString;
    public TextMeshProUGUI Title;
    public Dialogue[] UnlockDialogues = new Dialogue[0];
    public StoryState FallbackUnlockStoryState = null;

    public bool IsUnlocked
    {
        get
        {
            // A topic with no unlock dialogues and no fallback state is always unlocked.
            if (UnlockDialogues.Length == 0 && !FallbackUnlockStoryState)
                return true;
            
            foreach (var unlock in UnlockDialogues)
            {
                if (unlock.HasBeenSaid) return true;
            }

            // Reached only when no unlock dialogue was said. Unlocked once the current story state
            // is at or past the fallback, by library order; locked when there is no fallback.
            if (!FallbackUnlockStoryState) return false;
            int fallbackStoryInd = FallbackUnlockStoryState.Index();
            int currentStoryInd = CommonSaveData.GetCurrentStoryState().Index();
            return currentStoryInd >= fallbackStoryInd;
        }
    }

    public bool HasAttention => IsUnlocked && !CommonSaveData.HasInfoPanelBeenSeen(name);

    private void Awake()
    {
        Title.text = TitleString;
    }

    void Update()
    {
        // The topic is saved as seen by its GameObject name on every frame it shows in the info
        // panel.
        if (isActiveAndEnabled && AnimoUI.Instance.CurrentPanel == Panels.Info)
            CommonSaveData.SetInfoPanelSeen(name, true);
    }
}
