// Stand-in for FMOD for Unity's StudioEventEmitter, not the real thing: it plays nothing and keeps its parameters.
using System;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public class ParamRef
    {
        public float Value;
        public PARAMETER_ID ID;
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public ParamRef[] Params = new ParamRef[0];

        public EventDescription EventDescription { get; private set; }
        /// <summary>The last instance started; before any, one that is not playing.</summary>
        public EventInstance EventInstance { get; private set; } = new();

        /// <summary>Looks up the description of <see cref="EventReference"/>.</summary>
        public void Lookup() => EventDescription = new EventDescription(EventReference.Guid);

        /// <summary>Starts a new instance with the stored parameter values.</summary>
        public void Play()
        {
            Lookup();
            EventInstance = new EventInstance { IsPlaying = true };
            foreach (var param in Params)
                EventInstance.setParameterByID(param.ID, param.Value);
        }

        public void Stop()
        {
            EventInstance.IsPlaying = false;
        }

        public bool IsPlaying() => EventInstance.IsPlaying;

        public void SetParameter(PARAMETER_ID id, float value) => EventInstance.setParameterByID(id, value);
    }
}
