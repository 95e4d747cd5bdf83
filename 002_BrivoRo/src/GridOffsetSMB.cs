/*
 * Tells an IGridOffsetReceiver on the animator's object when this state is entered and exited,
 * passing itself so HalfTurn can be read. Without a receiver, nothing happens.
 */
using UnityEngine;

public class GridOffsetSMB : StateMachineBehaviour
{
    public bool HalfTurn;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        
        animator.GetComponent<IGridOffsetReceiver>()?.EnterSMB(this);
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        
        animator.GetComponent<IGridOffsetReceiver>()?.ExitSMB(this);
    }
}
