/*
 * A serializable holder of one cosmetic's id, kept as a string.
 */
using System;

[Serializable]
public class CosmeticReference
{
    public string CosmeticId;
}
