/*
 * Quest definitions stored as ScriptableObjects. Each asset's name is its quest id for save-data
 * lookups. The generic QuestAsset<T> fixes which QuestBehaviour component CreateBehaviour adds to
 * a new child object, and QuestBehaviour<T> hands the asset back typed as its own asset class.
 */
using System;
using JetBrains.Annotations;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.QuestMarker;
using UnityEngine;

public abstract class QuestAsset<T> : QuestAsset where T : QuestBehaviour
{
    public override Type QuestBehaviourType => typeof(T);
}

public abstract class QuestAsset : ScriptableObject
{
    public ObjectNameField Name;

    public QuestOptions Options = new QuestOptions();
    public GridObjectReferenceList<QuestMarkerObject> QuestMarkers = new GridObjectReferenceList<QuestMarkerObject>();

    public bool ResetIslandOnRestart;

    [SerializeField, UsedImplicitly] private Separator Separator;

    public abstract Type QuestBehaviourType { get; }

    /// <summary>
    /// Renaming the asset changes its id, so saved completion and attempt counts stored under the
    /// old name no longer match.
    /// </summary>
    public string QuestId => name;
    public bool IsUnlocked => Options.UnlockCondition.IsMet(QuestId);
    public bool HasBeenCompleted => CommonSaveData.HasQuestBeenCompleted(QuestId);

    public int Attempts => CommonSaveData.GetQuestAttempts(QuestId);

    public virtual void OnValidate()
    {
        if (string.IsNullOrEmpty(Options.DisplayName)) Options.DisplayName = QuestId;
    }

    public QuestBehaviour CreateBehaviour(Transform parentTransform)
    {
        var gameObject = new GameObject(QuestId);
        gameObject.transform.parent = parentTransform;
        // AddComponent returns a Component. The cast relies on QuestBehaviourType naming a
        // QuestBehaviour subtype, which QuestAsset<T> guarantees through its constraint.
        var behaviour = (QuestBehaviour)gameObject.AddComponent(QuestBehaviourType);
        behaviour.QuestAsset = this;

        return behaviour;
    }
}

[Serializable]
public class QuestOptions
{
    [Header("Info")]
    public string DisplayName;

    [TextArea]
    public string Description;

    public Sprite QuestIcon;

    public int QuestNumber;
    public bool IsKeyQuest;

    [Space, Header("Completion")]
    public Dialogue OnAttemptDialogue;
    public Dialogue OnReattemptDialogue;
    public Dialogue CompletionDialogue;

    public CosmeticReference UnlockedCosmetic;

    public UnlockCondition UnlockCondition;
}

public abstract class QuestBehaviour<T> : QuestBehaviour where T : QuestAsset
{
    public new T QuestAsset
    {
        // The cast throws if the stored asset is not a T.
        get => (T)base.QuestAsset;
        set => base.QuestAsset = value;
    }
}
