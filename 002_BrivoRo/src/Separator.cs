using System;

/// <summary>
/// A field that draws a dividing line in the inspector and holds no data.
/// </summary>
[Serializable]
public struct Separator
{
}
