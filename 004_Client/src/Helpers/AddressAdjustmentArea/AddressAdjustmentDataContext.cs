using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Client.Helpers.AddressAdjustmentArea
{
    /// <summary>
    /// Sender and recipient areas of the address adjustment in mm from the page's top left corner: the
    /// DataContext of MainWindow's areaStack (its fields bind to these properties), written by the mouse through
    /// AddressAdjustmentHelper, which redraws the areas on every change it is told of.
    /// </summary>
    public class AddressAdjustmentDataContext : INotifyPropertyChanged
    {
        private bool readonlyMode;
        private float senderTopPosition, senderLeftPosition, senderWidth, senderHeight, senderBottom;
        private float recipientTopPosition, recipientLeftPosition, recipientWidth, recipientHeight;

        public event PropertyChangedEventHandler PropertyChanged;

        // The two flags below raise nothing: no field shows them, and AddressAdjustmentHelper answers every change it
        // hears of (except ReadonlyMode) by re-extracting the address. IsFromMouseActivity frames a run of writes;
        // MainWindow raises one change after it on purpose (RecipientWidth++ then --).
        public bool CanChangeAdjustmentSetting { get; set; }
        public bool IsFromMouseActivity { get; set; }

        public bool ReadonlyMode { get => readonlyMode; set => Set(ref readonlyMode, value); }

        public float SenderTopPosition { get => senderTopPosition; set => Set(ref senderTopPosition, value); }
        public float SenderLeftPosition { get => senderLeftPosition; set => Set(ref senderLeftPosition, value); }
        public float SenderWidth { get => senderWidth; set => Set(ref senderWidth, value); }
        public float SenderHeight { get => senderHeight; set => Set(ref senderHeight, value); }
        public float SenderBottom { get => senderBottom; set => Set(ref senderBottom, value); }

        public float RecipientTopPosition { get => recipientTopPosition; set => Set(ref recipientTopPosition, value); }
        public float RecipientLeftPosition { get => recipientLeftPosition; set => Set(ref recipientLeftPosition, value); }
        public float RecipientWidth { get => recipientWidth; set => Set(ref recipientWidth, value); }
        public float RecipientHeight { get => recipientHeight; set => Set(ref recipientHeight, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
