/*
 * Plain data holders with public fields. PzaSenderOptions holds a display name and a sort value.
 * PzaSetup gathers status flags, an id, a sheet limit and settings grouped into sender, forwarding
 * and notes sections, where SenderOptionsParsed maps keys to PzaSenderOptions.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Client.Entities
{
    public class PzaSenderOptions
    {
        public string DisplayName;
        public int DisplaySort;

        /// <summary>
        /// Starts with an empty name and a sort value of 1.
        /// </summary>
        public PzaSenderOptions()
        {
            DisplayName = "";
            DisplaySort = 1;
        }
    }
    public class PzaSetup
    {
        public bool Active;
        public bool IsValid;
        public bool UiInitialized;

        public string Id;
        public int SheetLimit;
        public bool IsChecked;

        public string Aktenzeichen;

        //ab hier alles fuer Einstellungen

        //1. allgemeine Einstellungen
        public bool SenderShow;
        public bool SenderEnabled;
        public string SenderDefault;
        public string SenderSelected;
        public Dictionary<string, string> Senders;
        public Dictionary<string, Dictionary<string, string>> SenderOptions;
        public Dictionary<string, PzaSenderOptions> SenderOptionsParsed;

        //2. weiterleiten
        public bool ForwardShow;
        public bool ForwardEnabled;
        public bool ForwardAmtsgericht;
        public bool ForwardLandgericht;
        public bool ForwardInland;

        //3. spezielle Einstellungen
        public bool NotesShow;
        public bool NotesEnabled;
        public bool NotesEzAsuschluss;
        public bool NotesEzNichtAn;
        public string NotesEzNichtAnValue;
        public bool NotesNdniederlegung;
        public bool NotesUhrzeit;

        /// <summary>
        /// Sets only the status flags and Aktenzeichen; the dictionaries and the other strings stay
        /// null, and the remaining fields keep their default values until a caller fills them.
        /// </summary>
        public PzaSetup()
        {
            Active = false;
            IsValid = false;
            UiInitialized = false;
            IsChecked = false;
            Aktenzeichen = "";
        }
    }
}
