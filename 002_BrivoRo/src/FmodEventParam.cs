/*
 * Stores an FMOD parameter id as two serialized ints plus a value; ParamId rebuilds the id each
 * time it is read.
 */
using System;
using FMOD.Studio;

[Serializable]
public class FmodEventParam
{
    public FMODUnity.EventReference Event;
    
    public int Data1;
    public int Data2;

    public float Value;

    public PARAMETER_ID ParamId => new PARAMETER_ID{data1 = (uint)Data1, data2 = (uint)Data2};
    
}
