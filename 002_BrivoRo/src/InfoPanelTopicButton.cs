/*
 * A list button for a topic page, shown while the page is unlocked.
 */
using UnityEngine;

using TMPro;

public class InfoPanelTopicButton : InfoPanelListButton
{
    public Animator Animator;

    [AnimatorParameter]
    public int Anim_HasAttention;

    public TextMeshProUGUI TitleText;

    public TopicPage TopicPage;

    public override bool ShouldShow => TopicPage && TopicPage.IsUnlocked;

    /// <summary>
    /// Also sets the title on enable, guarded against missing references, so the title shows before
    /// the first Update.
    /// </summary>
    private void OnEnable()
    {
        if (TitleText && TopicPage)
            TitleText.text = TopicPage.TitleString;
    }

    void Update()
    {
        Animator.TrySetBool(Anim_HasAttention, TopicPage && TopicPage.HasAttention);
        TitleText.text = TopicPage.TitleString;
    }
}
