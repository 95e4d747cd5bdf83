/*
 * Configures the dog and ball references and how many successful ball interactions are required,
 * default three.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Dog;

public class DogBallQuest : QuestAsset<DogBallQuestBehaviour>
{
    public GridObjectReference<BallObject> SelectedBall;

    public GridObjectReference<DogObject> SelectedDog;

    public int NumInteractionsRequired = 3;
}
