using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;


public class FModParameterRedirector : MonoBehaviour
{
    // List of Animation event names and targets to apply.
    [SerializeField]
    public List<NamedParameter> Events = new List<NamedParameter>();

    // Workaround, execute on inspector update.
    private void OnValidate()
    {
        // Fills each target's event from its emitter whenever the inspector changes.
        foreach (var target in Events.SelectMany(e => e.Targets))
            target.OnValidate();
    }

    // called by Unity's animation events, see:
    // https://docs.unity3d.com/Manual/script-AnimationWindowEvent.html
    [UsedImplicitly]
    public void SetFmodParameter(string eventName)
    {
        // Several entries may share a name; all of them are applied.
        var found = false;
        foreach (var e in Events)
        {
            if (e.Name != eventName) continue;

            foreach (var target in e.Targets)
            {
                target.Apply();
                found = true;
            }
        }

        // Also warns when a matching entry exists but has no targets.
        if (!found)
            Debug.LogWarning($"Event name {eventName} event is null or unset", gameObject);
    }

    
    // Named Parameter (to redirect from AnimationEvent)
    [System.Serializable]
    public class NamedParameter
    {
        public string Name;
        public List<ParamTarget> Targets;
    }
}
