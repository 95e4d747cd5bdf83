/*
 * Keeps one quest bubble per marker of the current quest behaviours, reusing the same bubbles
 * across frames. The pool only grows: a new bubble is created when markers exceed the pool, and
 * leftover bubbles get a null target.
 */
using System.Collections.Generic;

using UnityEngine;

public class QuestBubbleContainer : MonoBehaviour
{
    public QuestBubble QuestBubblePrefab;
    public List<QuestBubble> QuestBubbles = new();

    void Update()
    {
        var questBehaviours = LevelManager.GetCurrentQuestBehaviours();
        var i = 0;
        if (questBehaviours != null)
        {
            foreach (var questBehaviour in questBehaviours)
            {
                for (var j = 0; j < questBehaviour.MarkerCount; j++)
                {
                    // Example: behaviours with 2 and 1 markers use bubbles 0 to 2; with five
                    // bubbles pooled, bubbles 3 and 4 are cleared below.
                    if (i >= QuestBubbles.Count)
                        QuestBubbles.Add(Instantiate(QuestBubblePrefab, transform));

                    var bubble = QuestBubbles[i];
                    bubble.SetTarget(questBehaviour, j);
                    i++;
                }
            }
        }

        for (var j = i; j < QuestBubbles.Count; j++)
        {
            var bubble = QuestBubbles[j];
            bubble.SetTarget(null, 0);
        }
    }
}
