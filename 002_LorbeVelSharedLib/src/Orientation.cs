/*
 * Two orientations, each tagged with a Description attribute holding its English display name.
 */
using System.ComponentModel;

namespace LorbeVelSharedLib
{
    public enum Orientation
    {
        [Description("Portrait")] Portrait,
        [Description("Landscape")] Landscape,

    }
}
