/// <summary>
/// Objects is another name for Item: the objects' wiggle button uses the item wiggle options.
/// </summary>
public enum WiggleTypes
{
    Character,
    Block,
    Item,
    Objects = Item
}
