/// <summary>
/// A shop tile type for special offers that adds no fields.
/// </summary>
public class SpecialOfferTileData : ShopTileData
{
}
