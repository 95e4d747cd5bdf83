/*
 * A button's data: an id of type T, a label and an icon.
 */
using UnityEngine;

public interface IButtonInfo<T>
{
    T Id { get; }
    string Label { get; }
    Sprite Icon { get; }
}
