using System;

/// <summary>
/// Inspector reference to an asset folder; nothing reads it at run time.
/// </summary>
[Serializable]
public class FolderReference
{
}
