/*
 * Identifies an item by a TypeIds value plus a variant index, with value equality and hashing for
 * use as a key, and an "Item$Index" text form that FromString parses back.
 */
using System;
using System.ComponentModel;
using BrivoRo.Animo.Constants;

[Serializable]
[TypeConverter(typeof(ComplexKeyConverter))]
public struct ItemVariantId : IEquatable<ItemVariantId>
{
    public TypeIds Item;
    public int VariantIndex;

    public ItemVariantId(TypeIds typeId, int variantId = 0)
    {
        Item = typeId;
        VariantIndex = variantId;
    }

    public static bool operator ==(ItemVariantId a, ItemVariantId b) => a.Equals(b);
    public static bool operator !=(ItemVariantId a, ItemVariantId b) => !a.Equals(b);

    public bool Equals(ItemVariantId other)
    {
        return Item == other.Item && VariantIndex == other.VariantIndex;
    }

    public override bool Equals(object obj)
    {
        if (obj is ItemVariantId)
        {
            ItemVariantId other = (ItemVariantId) obj;
            return Equals(other);
        }
        else
        {
            return false;
        }
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = (int) Item;
            // The unchecked multiply-and-XOR wraps on overflow instead of throwing; for an Item
            // value of 2 and index 1, 2*397=794, then 794^1=795.
            hash = (hash * 397) ^ VariantIndex;
            return hash;
        }
    }

    public override string ToString()
    {
        return $"{Item}${VariantIndex}";
    }

    public static ItemVariantId FromString(string keyString)
    {
        ItemVariantId key = default;
        // A null string yields the default key, with a zero-valued Item and index 0.
        if (keyString == null)
        {
            return key;
        }

        var split = keyString.Split('$');
        // The enum name is parsed ignoring case, and an unknown name throws.
        key.Item = (TypeIds) Enum.Parse(typeof(TypeIds), split[0], true);
        // Text with no '$' part gets index 0, the same as the constructor default.
        key.VariantIndex = split.Length > 1 ? int.Parse(split[1]) : 0;

        return key;
    }
}
