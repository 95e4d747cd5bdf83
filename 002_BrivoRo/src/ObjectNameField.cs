using System;

/// <summary>
/// Inspector field for a quest's object name; nothing reads it at run time.
/// </summary>
[Serializable]
public class ObjectNameField
{
}
