using BrivoRo.Animo;

public static class ItemVariantIdExtensions
{
   /// <summary>
   /// Pairs the object's TypeId with its VariantId.
   /// </summary>
   public static ItemVariantId GetItemVariantId(this GridObject obj)
   {
       return new ItemVariantId(obj.TypeId, obj.VariantId);
   }
}
