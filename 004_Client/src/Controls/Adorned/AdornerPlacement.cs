/*
 * Declares a two-value placement choice: Inside or Outside.
 */
using System.Windows.Controls;

namespace Client.Controls.Adorned
{
    public enum AdornerPlacement { Inside, Outside}
}
