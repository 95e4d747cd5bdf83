/*
 * Shows one island on the world map. Each frame it sets animator flags for whether the island's
 * unlock story state has been reached and whether the map reports the island as hovered or hinted.
 * It also eases the island's weight in a Cinemachine target group toward 1 when unlocked and
 * toward 0 when locked.
 */
using System.Linq;
using Cinemachine;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class IslandDiorama : MonoBehaviour
{
    public IslandAsset Island;
    public WorldMap WorldMap;
    
    [SerializeField] public Animator Animator;
    [SerializeField, AnimatorParameter] int Anim_IsEnabled;
    [SerializeField, AnimatorParameter] int Anim_IsHovered;
    [SerializeField, AnimatorParameter] int Anim_IsHinted;
    [SerializeField, AnimatorParameter] int Anim_OnClicked;
    
    public CinemachineTargetGroup TargetGroup;
    public float LerpRate = 0.1f;


    /// <summary>
    /// When the component is reset in the editor, it takes the parent WorldMap and, if no group is
    /// set, the first target group that already lists this transform.
    /// </summary>
    void Reset()
    {
        WorldMap = GetComponentInParent<WorldMap>();

        if (!TargetGroup)
        {
            var candidates = FindObjectsByType<CinemachineTargetGroup>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            foreach (var candidate in candidates)
            {
                if (candidate.m_Targets.All(it => it.target != transform))
                    continue;
                
                TargetGroup = candidate;
                break;
            }
        }
    }

    void Update()
    {
        // With no island asset the index is -1, which counts as unlocked for any current index of
        // -1 or more.
        int islandStoryState = Island ? Island.UnlockStoryState.Index() : -1;
        int currentStoryState = WorldMap.StoryState.Index();
        var isEnabled = islandStoryState <= currentStoryState;
        Animator.TrySetBool(Anim_IsEnabled, isEnabled);
        Animator.TrySetBool(Anim_IsHovered, WorldMap.HoveredDiorama == this);

        Animator.TrySetBool(Anim_IsHinted, WorldMap.HintedIsland && WorldMap.HintedIsland == Island);
        UpdateTargetGroup(isEnabled);
    }

    void UpdateTargetGroup(bool isUnlocked)
    {
        if (!TargetGroup)
            return;
        
        var found = false;
        var weight = isUnlocked ? 1 : 0;
        for (int i = 0; i <TargetGroup.m_Targets.Length; i++)
        {
            var target = TargetGroup.m_Targets[i];
            if (target.target != transform)
                continue;

            // The lerp moves a fixed fraction each frame: with LerpRate 0.1, a weight of 0 heading
            // to 1 becomes 0.1, then 0.19, then 0.271.
            target.weight = Mathf.Lerp(target.weight, weight, LerpRate);
            // Targets are structs, so the changed copy must be written back into the array.
            TargetGroup.m_Targets[i] = target;
            found = true;
        }

        if (!found)
        {
            // The island joins with weight 0 and radius 1 and fades in over the following frames.
            TargetGroup.AddMember(transform, 0, 1);
        }
    }
    
    
    public void OnClicked()
    {
        Animator.TrySetTrigger(Anim_OnClicked);
    }
}
