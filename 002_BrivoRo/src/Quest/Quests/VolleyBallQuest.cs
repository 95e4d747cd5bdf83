using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Objects.QuestMarker;

namespace Quest.Quests
{
    public class VolleyBallQuest : QuestAsset<VolleyBallQuestBehaviour>
    {
        // Each team needs a single marker with Red and Blue team respectively, to find the character which should try to hit the ball
        // If a character manages to make N flyovers (projectile intents over the opponents side) it wins the quest for his team
        public GridObjectReference<QuestMarkerObject> SelectedRedQuestMarker;

        public GridObjectReference<QuestMarkerObject> SelectedBlueQuestMarker;

        public GridObjectReference<BallObject> SelectedBall;

        /// <summary>
        /// Both goal areas are lists of selected paint objects rather than a rectangle between two
        /// corners.
        /// </summary>
        public GridObjectReferenceList<RedPaintObject> SelectedRedPaints = new();

        public GridObjectReferenceList<BluePaintObject>
            SelectedBluePaints = new(); // Blue paint that is used as a goal area

        public int FlyOversRequired = 5;
    }
}
