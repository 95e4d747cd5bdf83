/*
 * Hooks Level invokes around each simulation step and on reset, plus its type.
 */
using UnityEngine;

public abstract class LevelObserver : MonoBehaviour
{
    public abstract LevelTypes LevelType {get;}
    public abstract void BeforeStep( Level level );
    
    public abstract void AfterStep( Level level );

    public abstract void OnReset( Level level );    

}
