/*
 * Links an FMOD emitter to one parameter setting. OnValidate copies the emitter's event into the
 * stored parameter, and Apply updates matching entries in the emitter's saved Params before
 * setting the live parameter.
 */
using System;

// Fmod Event attached to parameters and values to set
[Serializable]
public class ParamTarget
{
    public FMODUnity.StudioEventEmitter Emitter;
    
    public FmodEventParam ParameterValue;

    public void OnValidate()
    {
        if (ParameterValue == null) ParameterValue = new FmodEventParam();
        if (Emitter) ParameterValue.Event = Emitter.EventReference;
    }

    public void Apply()
    {
        // Entries match when both halves of the id match, so the stored list agrees with the value
        // set below.
        foreach (var param in Emitter.Params)
        {
            if (param.ID.data1 != ParameterValue.ParamId.data1) continue;
            if (param.ID.data2 != ParameterValue.ParamId.data2) continue;
            
            param.Value = ParameterValue.Value;
        }
        Emitter.SetParameter(ParameterValue.ParamId, ParameterValue.Value);
    }
}
