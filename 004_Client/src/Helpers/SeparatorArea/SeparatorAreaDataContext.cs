using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Client.Helpers.SeparatorArea
{
    /// <summary>
    /// The separator's keyword rectangle in mm from the page's top left corner: the DataContext of MainWindow's
    /// grdPdfSeparatorOptionRechteck (its fields bind to these properties), read by Separator and
    /// SeparatorAreaHelper when it changes.
    /// </summary>
    public class SeparatorAreaDataContext : INotifyPropertyChanged
    {
        private float leftPosition, topPosition, width, height;

        public event PropertyChangedEventHandler PropertyChanged;

        // Every write raises PropertyChanged, an unchanged value too: Separator recomputes its page rectangle only
        // on this event, and MainWindow writes a loaded preset's values back without knowing whether they differ.
        public float LeftPosition { get => leftPosition; set { leftPosition = value; OnPropertyChanged(); } }
        public float TopPosition { get => topPosition; set { topPosition = value; OnPropertyChanged(); } }
        public float Width { get => width; set { width = value; OnPropertyChanged(); } }
        public float Height { get => height; set { height = value; OnPropertyChanged(); } }

        /// <summary>Describes the rectangle under its fields; refreshed by <see cref="UpdateHint"/>.</summary>
        public string Hint { get; private set; } = "";

        public void UpdateHint()
        {
            Hint = string.Format(CultureInfo.CurrentCulture,
                "Schlüsselwortbereich {0:0.#} × {1:0.#} mm, {2:0.#} mm von links, {3:0.#} mm von oben. Im Dokument mit der Maus verschieben oder an den Kanten ziehen.",
                Width, Height, LeftPosition, TopPosition);
            OnPropertyChanged(nameof(Hint));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
