using System.Windows.Controls;
using CustomExtension;
using CustomExtension.UIFunctions.Find;

namespace Client.Controls.Adorned
{
    public enum AdornerPlacement { Inside, Outside}
}
