/*
 * Names the material texture a filter targets, either Main or Tile.
 */
namespace PaintCraft.Tools.Filters.MaterialFilter
{
    public enum TextureName
    {
        Main,
        Tile
    }
}
