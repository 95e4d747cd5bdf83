using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.QuestMarker;

namespace Quest.Quests
{
    public class FootBallQuest : QuestAsset<FootBallQuestBehaviour>
    {
        public GridObjectReference<BallObject> SelectedBall;
        
        // Each team needs a single marker with Red and Blue team respectively, to find the character which should try to hit the ball in the goal
        // If a character hits the ball on the opponents side, it gets awarded a goal automatically
        
        public GridObjectReference<QuestMarkerObject> SelectedRedQuestMarker;

        public GridObjectReference<QuestMarkerObject> SelectedBlueQuestMarker;
        
        /// <summary>
        /// Once the winning target is reached, the quest completes only if the losing team has at
        /// least this many goals. Otherwise it fails.
        /// </summary>
        public int LosingTeamGoalsRequired = 1;
        /// <summary>
        /// Must be above zero, since progress divides the leading team's goals by it.
        /// </summary>
        public int WinningTeamGoalsRequired = 3;
    }
}
