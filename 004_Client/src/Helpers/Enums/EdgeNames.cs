/*
 * Declares nine named positions: four sides, four corners and a center.
 */
namespace Client.Helpers.Enums
{
    /// <summary>
    /// Values are explicit: sides 0–3, corners 4–7, center 8, whatever their written order.
    /// </summary>
    public enum EdgeNames {topRight = 4, topLeft = 5,  bottomRight = 6,bottomLeft = 7,  top = 0, bottom = 1, right = 2, left = 3, center = 8 }
}
