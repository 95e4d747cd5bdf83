/*
 * Settings for the dog-petting quest: which dog, and how many pets are required.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Dog;

public class PetDogQuest : QuestAsset<PetDogQuestBehaviour>
{
    public GridObjectReference<DogObject> SelectedDog;
    public int NumPetsRequired;
}
