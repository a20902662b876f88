/*
 * Holds one outbox document's data for a WPF view. Only IsSelected raises a change notice, so a
 * bound list can refresh its tick; every other property is a plain auto-property and sends no
 * notice when set.
 */
using System.ComponentModel;
using System;

namespace Client.Entities
{
    public class PostalOutBoxDocument : INotifyPropertyChanged
    {
        /// <summary>
        /// Writing this directly changes the tick without notifying the view; only the IsSelected
        /// setter raises the event.
        /// </summary>
        public bool _isSelected { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Setting the same value again fires no event, so repeated assignments cause no
                // extra refreshes.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public long DocumentId { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? SentDate { get; set; }
        public string Username { get; set; }
        public string Address { get; set; }
        public string CountryIso { get; set; }
        public bool Duplex { get; set; }
        public bool Colored { get; set; }
        public string Bzl { get; set; }
        public int Pages { get; set; }
        public int Sheets { get; set; }
        public double? Price { get; set; }
        public string Status { get; set; }
        public string DocumentStatus { get; set; }
        public string Filename { get; set; }

        public string _Username { get; set; }
        public string _Address { get; set; }
        public string _Status { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscriber the null-conditional skips the call instead of throwing; the name
            // passed must match the property exactly for bindings to update.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
