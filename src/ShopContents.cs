/*
 * Shop data: a version string and its list of tiles.
 */
using System.Collections.Generic;

public class ShopContents
{
    public string versionNumber;
    public List<ShopTileData> tiles = new List<ShopTileData>();
}
