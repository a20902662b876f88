/*
 * Keeps a working sender area, a working recipient area and three extra options, and manages a
 * list of named settings. The list holds three fixed presets followed by user-saved entries, which
 * are stored as JSON in the application's user settings. The constructor runs Reset before
 * building the presets, so the presets first point at the default area objects that Reset creates;
 * setDefaultAreas later points them at areas taken from a document. setAreaCoordinate edits the
 * working areas, setAreasAndExtraOptions loads a named setting into them, and the setGlobalAreas
 * overloads push copies into a Document or an area dictionary. loadSettings appends saved entries,
 * so unloadSettings must remove them before another load.
 */
using Client.Businesslogic;
using ClientOpenApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Client.Entities
{
    class AddressAdjustment
    {
        /// <summary>
        /// Combo box whose ItemsSource is rebuilt from the setting names whenever the list changes;
        /// its SelectedItem is always set to a name string.
        /// </summary>
        public ComboBox comboBoxListSettings { get; private set; }
        /// <summary>
        /// The preset names double as combo box entries and as reserved names:
        /// SettingNameIsNotAllowed, saveSetting and deleteSetting reject them case-insensitively
        /// after trimming, and the JSON written to user config leaves them out.
        /// </summary>
        public const string PresetDisabled = "Adresskorrektur inaktiv";
        public const string PresetAutomatic = "Automatische Adresskorrektur";
        public const string PresetCreateNew = "Neue Adresskorrektur erstellen";
        /// <summary>
        /// Chooses which working area setAreaCoordinate edits; Invalid, or any other value, makes
        /// that call do nothing.
        /// </summary>
        public enum Type : ushort
        {
            Invalid = 0,
            Sender = 1,
            Recipient = 2
        }

        /// <summary>
        /// Says which edge setAreaCoordinate writes; the two bottom-right values are taken as a
        /// width and a height relative to left and top, not as absolute positions.
        /// </summary>
        public enum Coordinate : int
        {
            xLeftTop = 0,
            yLeftTop = 1,
            xRightBottom = 2,
            yRightBottom = 3
        }

        /// <summary>
        /// The three presets are created once in the constructor and stay in currentSettings for
        /// the object's lifetime, because unloadSettings keeps them and deleteSetting refuses their
        /// names.
        /// </summary>
        private Settings settingsCreate { get; set; }
        private Settings settingsDisabled { get; set; }
        private Settings settingsAutomatic { get; set; }
        
        private Settings currentSetting { get; set; }
        /// <summary>
        /// Presets come first (disabled, automatic, create new), then saved entries sorted by name
        /// as loadSettings appends them, or new ones at the end as saveSetting adds them; name
        /// lookups take the first match.
        /// </summary>
        private List<Settings> currentSettings { get; set; }
        
        /// <summary>
        /// Working areas that setAreaCoordinate edits and saveSetting stores;
        /// setAreasAndExtraOptions overwrites their fields in place instead of replacing the
        /// objects.
        /// </summary>
        public OutputArea outputArea_sender { get; set; }
        public OutputArea outputArea_recipient { get; set; }

        /// <summary>
        /// Areas handed to the presets; they are replaced by Reset and by setDefaultAreas, which
        /// stores the caller's objects rather than copies.
        /// </summary>
        private OutputArea defaultOutputArea_sender { get; set; }
        private OutputArea defaultOutputArea_recipient { get; set; }

        /// <summary>
        /// Extra options that are saved with a setting and restored from it alongside the two
        /// areas.
        /// </summary>
        public bool CoverSheet { get; private set; }
        public bool OverwriteSender { get; private set; }
        public string Sender { get; private set; }

        /// <summary>
        /// These names identify the two areas; setGlobalAreas(Dictionary) and setDefaultAreas match
        /// list entries by them.
        /// </summary>
        public const string areaName_sender = "Absender";
        public const string areaName_recipient = "Adresse";

        public const int refreshingTime = 500;

        /// <summary>
        /// Guards setDefaultAreas so that only its first call with a non-null list after Reset
        /// takes effect.
        /// </summary>
        private bool defaultOutputAreasAreSet { get; set; }

        public bool ignoreEvent { get; set; }
        public bool applyOnSelect { get; set; }

        public DateTime lastClick { get; set; }
        public bool isWaiting { get; set; }
        public readonly object lastClickLock = new object();
        public readonly object isWaitingLock = new object();
        public bool isAllowedOptimization { get; set; }

        /// <summary>
        /// Reset must run first: it creates the default areas the presets below point to, and its
        /// unloadSettings call returns at once because currentSettings is still null.
        /// </summary>
        public AddressAdjustment(ComboBox comboBoxListSettings)
        {
            this.comboBoxListSettings = comboBoxListSettings;
            Reset();

            // All three presets share the same two default area objects rather than copies, so an
            // in-place edit of one preset's area shows in the others.
            settingsCreate = new Settings {
                Name = PresetCreateNew,
                outputArea_sender = defaultOutputArea_sender,
                outputArea_recipient = defaultOutputArea_recipient,
                CoverSheet = false,
                OverwriteSender = false,
                Sender = ""
            };

            settingsDisabled = new Settings {
                Name = PresetDisabled,
                outputArea_sender = defaultOutputArea_sender,
                outputArea_recipient = defaultOutputArea_recipient,
                CoverSheet = false,
                OverwriteSender = false,
                Sender = ""
            };

            settingsAutomatic = new Settings {
                Name = PresetAutomatic,
                outputArea_sender = defaultOutputArea_sender,
                outputArea_recipient = defaultOutputArea_recipient,
                CoverSheet = false,
                OverwriteSender = false,
                Sender = ""
            };

            // The order of these calls fixes the first three combo box entries.
            currentSettings = new List<Settings>();
            currentSettings.Add(settingsDisabled);
            currentSettings.Add(settingsAutomatic);
            currentSettings.Add(settingsCreate);
        }

        /// <summary>
        /// Sets the working and default areas back to zero-size rectangles, clears
        /// defaultOutputAreasAreSet so setDefaultAreas will apply again, and drops saved entries
        /// from the list. The presets are not touched, so they keep the previous default area
        /// objects until setDefaultAreas runs.
        /// </summary>
        public void Reset()
        {
            lastClick = DateTime.Now;

            isWaiting = false;
            isAllowedOptimization = false;

            // The sender and recipient areas differ only in Name, which is how the other methods
            // tell them apart.
            outputArea_sender = new OutputArea {
                Name = areaName_sender,
                Type = "Extract",
                Top = 0,
                Bottom = 0,
                Left = 0,
                Right = 0
            };

            outputArea_recipient = new OutputArea {
                Name = areaName_recipient,
                Type = "Extract",
                Top = 0,
                Bottom = 0,
                Left = 0,
                Right = 0
            };

            defaultOutputArea_sender = new OutputArea {
                Name = areaName_sender,
                Type = "Extract",
                Top = 0,
                Bottom = 0,
                Left = 0,
                Right = 0
            };

            defaultOutputArea_recipient = new OutputArea {
                Name = areaName_recipient,
                Type = "Extract",
                Top = 0,
                Bottom = 0,
                Left = 0,
                Right = 0
            };

            defaultOutputAreasAreSet = false;
            
            ignoreEvent = false;
            applyOnSelect = true;

            // unloadSettings also refreshes the combo box so it lists only the presets.
            unloadSettings();
        }

        /// <summary>
        /// Applies one edited value to the working areas. For the sender with xLeftTop, Left 10,
        /// Right 60 and a value of 20: deltaX is 10, Left becomes 20 and Right becomes 70, so the
        /// width of 50 is kept.
        /// </summary>
        public void setAreaCoordinate(AddressAdjustment.Type type, Coordinate coordinate, double coordinateValue)
        {
            float deltaX;

            if (type == Type.Sender) {
                switch (coordinate) {
                    case Coordinate.xLeftTop:
                        deltaX = (float)coordinateValue - outputArea_sender.Left;
                        outputArea_sender.Left = (float)coordinateValue;
                        outputArea_sender.Right += deltaX;
                        break;
                    // Only Top moves here and Bottom stays put, so the height changes.
                    case Coordinate.yLeftTop:
                        outputArea_sender.Top = (float)coordinateValue;
                        break;
                    // The value is a width: Left 20 with a value of 50 gives Right 70.
                    case Coordinate.xRightBottom:
                        outputArea_sender.Right = outputArea_sender.Left + (float)coordinateValue;
                        break;
                    // The value is a height: Top 5 with a value of 30 makes Bottom 35, and the
                    // recipient's Top then follows to 35 so the recipient area starts where the
                    // sender area ends.
                    case Coordinate.yRightBottom:
                        float deltaY = (outputArea_sender.Top + (float)coordinateValue) - outputArea_sender.Bottom;
                        outputArea_sender.Bottom += deltaY;
                        outputArea_recipient.Top = outputArea_sender.Bottom;
                        break;
                    default:
                        break;
                }
            } else if (type == Type.Recipient) {
                switch (coordinate) {
                    case Coordinate.xLeftTop:
                        deltaX = (float)coordinateValue - outputArea_recipient.Left;
                        outputArea_recipient.Left = (float)coordinateValue;
                        outputArea_recipient.Right += deltaX;
                        break;
                    // Keeps the two areas adjacent from the other side: the sender's Bottom
                    // follows the recipient's new Top.
                    case Coordinate.yLeftTop:
                        outputArea_recipient.Top = (float)coordinateValue;
                        outputArea_sender.Bottom = outputArea_recipient.Top;
                        break;
                    case Coordinate.xRightBottom:
                        outputArea_recipient.Right = outputArea_recipient.Left + (float)coordinateValue;
                        break;
                    case Coordinate.yRightBottom:
                        // This value is also a height: Top 35 with a value of 40 gives Bottom 75.
                        outputArea_recipient.Bottom = outputArea_recipient.Top + (float)coordinateValue;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sends copies of the working areas to the document, so later setAreaCoordinate calls do
        /// not change what the document holds. Both areas go under "Default.Document" with the same
        /// remaining arguments; a null document does nothing.
        /// </summary>
        public void setGlobalAreas(Document document)
        {
            if (document == null) { return; }

            OutputArea outputArea_sender_copy = new OutputArea {
                Name = outputArea_sender.Name,
                Type = outputArea_sender.Type,
                Top = outputArea_sender.Top,
                Bottom = outputArea_sender.Bottom,
                Left = outputArea_sender.Left,
                Right = outputArea_sender.Right
            };

            OutputArea outputArea_recipient_copy = new OutputArea
            {
                Name = outputArea_recipient.Name,
                Type = outputArea_recipient.Type,
                Top = outputArea_recipient.Top,
                Bottom = outputArea_recipient.Bottom,
                Left = outputArea_recipient.Left,
                Right = outputArea_recipient.Right
            };

            document.AddOrReplaceContentAreaAsOutputArea(outputArea_sender_copy, "Default.Document", Document.ContentAreaType.Invalid, 0, Document.AreaColorDefault, true, 0);
            document.AddOrReplaceContentAreaAsOutputArea(outputArea_recipient_copy, "Default.Document", Document.ContentAreaType.Invalid, 0, Document.AreaColorDefault, true, 0);
        }

        public void SetExtraOptionCoverSheet(bool coverSheet)
        {
            CoverSheet = coverSheet;
        }

        public void SetExtraOptionOverwriteSender(bool overwriteSender)
        {
            OverwriteSender = overwriteSender;
        }

        public void SetExtraOptionSender(string sender)
        {
            Sender = sender;
        }

        /// <summary>
        /// Works like the overload above but takes the areas from a named setting instead of the
        /// working areas. The name must match exactly, including case and spacing; an unknown, null
        /// or empty name does nothing.
        /// </summary>
        public void setGlobalAreas(Document document, string settingName)
        {
            if (document == null) { return; }
            if (settingName == null || settingName == "") { return; }

            Settings setting = currentSettings.FirstOrDefault(s => s.Name == settingName);
            if (setting == null) { return; }

            OutputArea outputArea_sender_copy = new OutputArea
            {
                Name = setting.outputArea_sender.Name,
                Type = setting.outputArea_sender.Type,
                Top = setting.outputArea_sender.Top,
                Bottom = setting.outputArea_sender.Bottom,
                Left = setting.outputArea_sender.Left,
                Right = setting.outputArea_sender.Right
            };

            OutputArea outputArea_recipient_copy = new OutputArea
            {
                Name = setting.outputArea_recipient.Name,
                Type = setting.outputArea_recipient.Type,
                Top = setting.outputArea_recipient.Top,
                Bottom = setting.outputArea_recipient.Bottom,
                Left = setting.outputArea_recipient.Left,
                Right = setting.outputArea_recipient.Right
            };

            document.AddOrReplaceContentAreaAsOutputArea(outputArea_sender_copy, "Default.Document", Document.ContentAreaType.Invalid, 0, Document.AreaColorDefault, true, 0);
            document.AddOrReplaceContentAreaAsOutputArea(outputArea_recipient_copy, "Default.Document", Document.ContentAreaType.Invalid, 0, Document.AreaColorDefault, true, 0);
        }

        /// <summary>
        /// Replaces, in the "Default.Document" list only, every entry named like the sender or
        /// recipient area with a copy of the working area. No entries are added, so a list without
        /// those names stays as it is, and nothing changes when the key is absent.
        /// </summary>
        public void setGlobalAreas(Dictionary<string, List<OutputArea>> outputAreas)
        {
            OutputArea outputArea_sender_copy = new OutputArea {
                Name = outputArea_sender.Name,
                Type = outputArea_sender.Type,
                Top = outputArea_sender.Top,
                Bottom = outputArea_sender.Bottom,
                Left = outputArea_sender.Left,
                Right = outputArea_sender.Right
            };

            OutputArea outputArea_recipient_copy = new OutputArea
            {
                Name = outputArea_recipient.Name,
                Type = outputArea_recipient.Type,
                Top = outputArea_recipient.Top,
                Bottom = outputArea_recipient.Bottom,
                Left = outputArea_recipient.Left,
                Right = outputArea_recipient.Right
            };

            if (outputAreas.Keys.Contains("Default.Document")) {
                for (var i = 0; i < outputAreas["Default.Document"].Count; i++) {
                    // If several entries share a name, they all receive the same copy object.
                    if (outputAreas["Default.Document"][i].Name == areaName_sender) {
                        outputAreas["Default.Document"][i] = outputArea_sender_copy;
                    } else if (outputAreas["Default.Document"][i].Name == areaName_recipient) {
                        outputAreas["Default.Document"][i] = outputArea_recipient_copy;
                    }
                }
            }
        }

        /// <summary>
        /// Loads a setting into the working state by copying field values into the existing area
        /// objects, so the setting's own areas are not shared and later edits leave it unchanged.
        /// An unknown name falls back to the disabled preset, which is never removed, so First
        /// finds it.
        /// </summary>
        public void setAreasAndExtraOptions(string areaName)
        {
            Settings setting = currentSettings.FirstOrDefault(s => s.Name == areaName);
            if (setting == null) { setting = currentSettings.First(s => s.Name == PresetDisabled); }

            outputArea_sender.Name = setting.outputArea_sender.Name;
            outputArea_sender.Type = setting.outputArea_sender.Type;
            outputArea_sender.Top = setting.outputArea_sender.Top;
            outputArea_sender.Bottom = setting.outputArea_sender.Bottom;
            outputArea_sender.Left = setting.outputArea_sender.Left;
            outputArea_sender.Right = setting.outputArea_sender.Right;

            outputArea_recipient.Name = setting.outputArea_recipient.Name;
            outputArea_recipient.Type = setting.outputArea_recipient.Type;
            outputArea_recipient.Top = setting.outputArea_recipient.Top;
            outputArea_recipient.Bottom = setting.outputArea_recipient.Bottom;
            outputArea_recipient.Left = setting.outputArea_recipient.Left;
            outputArea_recipient.Right = setting.outputArea_recipient.Right;

            CoverSheet = setting.CoverSheet;
            OverwriteSender = setting.OverwriteSender;
            Sender = setting.Sender;
        }

        /// <summary>
        /// Hands the document's default areas to all three presets, and only once after Reset; a
        /// null list leaves the flag unset so a later call can still apply. Entries are matched by
        /// area name and stored by reference; with several matches the last one wins, and an area
        /// missing from the list keeps its previous default.
        /// </summary>
        public void setDefaultAreas(List<OutputArea> outputAreas)
        {
            if (!defaultOutputAreasAreSet) {
                if (outputAreas != null) {
                    // gets area values
                    foreach (OutputArea oap in outputAreas) {
                        if (oap.Name == areaName_sender) {
                            defaultOutputArea_sender = oap;
                        } else if (oap.Name == areaName_recipient) {
                            defaultOutputArea_recipient = oap;
                        }
                    }

                    // sets default areas for setting case disabled
                    currentSettings.Where(s => s.Name == PresetDisabled).FirstOrDefault().outputArea_sender = defaultOutputArea_sender;
                    currentSettings.Where(s => s.Name == PresetDisabled).FirstOrDefault().outputArea_recipient = defaultOutputArea_recipient;

                    // sets default areas for setting case automatic
                    currentSettings.Where(s => s.Name == PresetAutomatic).FirstOrDefault().outputArea_sender = defaultOutputArea_sender;
                    currentSettings.Where(s => s.Name == PresetAutomatic).FirstOrDefault().outputArea_recipient = defaultOutputArea_recipient;

                    // sets default areas for setting case create new
                    currentSettings.Where(s => s.Name == PresetCreateNew).FirstOrDefault().outputArea_sender = defaultOutputArea_sender;
                    currentSettings.Where(s => s.Name == PresetCreateNew).FirstOrDefault().outputArea_recipient = defaultOutputArea_recipient;

                    defaultOutputAreasAreSet = true;
                }
            }
        }

        /// <summary>
        /// Call this after unloadSettings (for example through Reset), since loadSettings appends.
        /// The previous selection is restored if its exact name is still listed; otherwise,
        /// including when it is null, the disabled preset is selected.
        /// </summary>
        public void updateSettings(string lastSelection = null)
        {
            loadSettings();
            if (currentSettings.Select(s => s.Name).Contains(lastSelection)) {
                comboBoxListSettings.SelectedItem = lastSelection;
            } else {
                comboBoxListSettings.SelectedItem = settingsDisabled.Name;
            }
        }

        /// <summary>
        /// Appends the saved entries, sorted by name, after whatever the list already holds; an
        /// empty stored string leaves only the presets. ItemsSource receives a deferred projection
        /// of the list.
        /// </summary>
        public void loadSettings()
        {
            // Load saved settings
            if (Properties.Settings.Default.AddressAdjustmentSettings != "") {
                foreach (Settings setting in JsonConvert.DeserializeObject<List<Settings>>(Properties.Settings.Default.AddressAdjustmentSettings).OrderBy(s => s.Name)) {
                    currentSettings.Add(setting);
                }
            }

            comboBoxListSettings.ItemsSource = currentSettings.Select(s => s.Name);
        }

        /// <summary>
        /// The null check covers the call from Reset inside the constructor, before the list
        /// exists; only exact preset names survive the removal.
        /// </summary>
        public void unloadSettings()
        {
            if (currentSettings == null) { return; }
            currentSettings.RemoveAll(s => (s.Name != PresetDisabled) && (s.Name != PresetCreateNew) && (s.Name != PresetAutomatic));
            comboBoxListSettings.ItemsSource = currentSettings.Select(s => s.Name);
        }

        public bool SettingNameIsAllowed(string name)
        {
            return !SettingNameIsNotAllowed(name);
        }

        /// <summary>
        /// Returns true for null, empty or whitespace names and for preset names compared after
        /// trimming and lower-casing, so " automatische adresskorrektur " is refused.
        /// </summary>
        public bool SettingNameIsNotAllowed(string name)
        {
            // if setting "name" is not allowed return true
            if (string.IsNullOrWhiteSpace(name)) { return true; }
            if ((name.Trim().ToLower() == PresetDisabled.ToLower()) || (name.Trim().ToLower() == PresetCreateNew.ToLower()) || (name.Trim().ToLower() == PresetAutomatic.ToLower())) { return true; }

            return false;
        }

        /// <summary>
        /// Matches trimmed, lower-cased names, so "Brief " finds "brief"; preset names give false
        /// even though the presets are in the list.
        /// </summary>
        public bool SettingExists(string name)
        {
            if (SettingNameIsNotAllowed(name)) { return false; }

            // "trim lower" for name of setting "name" to update
            var settingToCheck = currentSettings.Where(s => s.Name.Trim().ToLower() == name.Trim().ToLower()).FirstOrDefault();
            if (settingToCheck == null) { return false; }

            return true;
        }

        /// <summary>
        /// Compares the stored setting with the working areas and extra options field by field,
        /// using exact equality even for floats. A name that is not stored yet counts as changed,
        /// while preset and blank names give false.
        /// </summary>
        public bool SettingIsChanged(string name)
        {
            if (SettingNameIsNotAllowed(name)) { return false; }

            // "trim lower" for name of setting "name" to update
            var settingToCheck = currentSettings.Where(s => s.Name.Trim().ToLower() == name.Trim().ToLower()).FirstOrDefault();
            if (settingToCheck == null) { return true; }

            if (settingToCheck.outputArea_sender.Name != outputArea_sender.Name) { return true; }
            if (settingToCheck.outputArea_sender.Type != outputArea_sender.Type) { return true; }
            if (settingToCheck.outputArea_sender.Top != outputArea_sender.Top) { return true; }
            if (settingToCheck.outputArea_sender.Bottom != outputArea_sender.Bottom) { return true; }
            if (settingToCheck.outputArea_sender.Left != outputArea_sender.Left) { return true; }
            if (settingToCheck.outputArea_sender.Right != outputArea_sender.Right) { return true; }

            if (settingToCheck.outputArea_recipient.Name != outputArea_recipient.Name) { return true; }
            if (settingToCheck.outputArea_recipient.Type != outputArea_recipient.Type) { return true; }
            if (settingToCheck.outputArea_recipient.Top != outputArea_recipient.Top) { return true; }
            if (settingToCheck.outputArea_recipient.Bottom != outputArea_recipient.Bottom) { return true; }
            if (settingToCheck.outputArea_recipient.Left != outputArea_recipient.Left) { return true; }
            if (settingToCheck.outputArea_recipient.Right != outputArea_recipient.Right) { return true; }

            if (settingToCheck.CoverSheet != CoverSheet) { return true; }
            if (settingToCheck.OverwriteSender != OverwriteSender) { return true; }
            if (settingToCheck.Sender != Sender) { return true; }

            // return false if there is no change
            return false;
        }

        /// <summary>
        /// Stores the working state under the given name, asking before an overwrite unless
        /// askForOverwrite is false, then writes all saved entries to user config. Returns true
        /// only when it saved; blank or preset names show a notice and return false.
        /// </summary>
        public bool saveSetting(string name, bool askForOverwrite = true)
        {
            bool returnValue = false;
            bool overwrite = false;

            if (name == null || name.Trim() == "") {
                MessageBox.Show("Bitte geben Sie einen Namen der Einstellung ein, die Sie speichern wollen.", "Hinweis!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return returnValue;
            }

            if ((name.Trim().ToLower() == PresetDisabled.ToLower()) || (name.Trim().ToLower() == PresetCreateNew.ToLower()) || (name.Trim().ToLower() == PresetAutomatic.ToLower())) {
                MessageBox.Show("Diese Auswahl kann nicht überschrieben werden.\nBitte wählen Sie einen Namen, der nicht \"" + PresetDisabled + "\", nicht \"" + PresetCreateNew + "\" und nicht " + PresetAutomatic + " lautet.", "Hinweis!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return returnValue;
            }

            // The match is trimmed and case-insensitive, so "Brief" overwrites an existing "brief
            // ".
            if (currentSettings.Where(s => s.Name.Trim().ToLower() == name.Trim().ToLower()).Count() != 0) {
                if (askForOverwrite) {
                    if (MessageBoxResult.No == MessageBox.Show("Wollen Sie die gespeicherten Werte von: \"" + name + "\" wirklich überschreiben?", "Achtung!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation)) {
                        return returnValue;
                    } else {
                        overwrite = true;
                    }
                } else {
                    overwrite = true;
                }
            }
            
            // Add setting in list
            if (!overwrite) {
                currentSettings.Add(new Settings {
                    Name = name,
                    outputArea_sender = new OutputArea {
                        Name = outputArea_sender.Name,
                        Type = outputArea_sender.Type,
                        Top = outputArea_sender.Top,
                        Bottom = outputArea_sender.Bottom,
                        Left = outputArea_sender.Left,
                        Right = outputArea_sender.Right
                    },
                    outputArea_recipient = new OutputArea {
                        Name = outputArea_recipient.Name,
                        Type = outputArea_recipient.Type,
                        Top = outputArea_recipient.Top,
                        Bottom = outputArea_recipient.Bottom,
                        Left = outputArea_recipient.Left,
                        Right = outputArea_recipient.Right
                    },
                    CoverSheet = CoverSheet,
                    OverwriteSender = OverwriteSender,
                    Sender = Sender
                });
                comboBoxListSettings.ItemsSource = currentSettings.Select(s => s.Name);
            } else {
                // An overwrite updates the first matching entry in place and keeps its stored name
                // with its original spelling; the combo box is not refreshed here because no name
                // changed.
                Settings setting = currentSettings.First(s => s.Name.Trim().ToLower() == name.Trim().ToLower());
                setting.outputArea_sender.Name = outputArea_sender.Name;
                setting.outputArea_sender.Type = outputArea_sender.Type;
                setting.outputArea_sender.Top = outputArea_sender.Top;
                setting.outputArea_sender.Bottom = outputArea_sender.Bottom;
                setting.outputArea_sender.Left = outputArea_sender.Left;
                setting.outputArea_sender.Right = outputArea_sender.Right;

                setting.outputArea_recipient.Name = outputArea_recipient.Name;
                setting.outputArea_recipient.Type = outputArea_recipient.Type;
                setting.outputArea_recipient.Top = outputArea_recipient.Top;
                setting.outputArea_recipient.Bottom = outputArea_recipient.Bottom;
                setting.outputArea_recipient.Left = outputArea_recipient.Left;
                setting.outputArea_recipient.Right = outputArea_recipient.Right;

                setting.CoverSheet = CoverSheet;
                setting.OverwriteSender = OverwriteSender;
                setting.Sender = Sender;
            }

            // save list to user config
            Properties.Settings.Default.AddressAdjustmentSettings = JsonConvert.SerializeObject(currentSettings.Where(s => (s.Name != PresetDisabled) && (s.Name != PresetCreateNew) && (s.Name != PresetAutomatic)).ToList(), Newtonsoft.Json.Formatting.Indented);
            Properties.Settings.Default.Save();
            returnValue = true;

            return returnValue;
        }

        /// <summary>
        /// Asks for confirmation before looking the name up, so an unknown name is noticed only
        /// after the user answers Yes, and the method then returns false with no message. On
        /// success it selects the create-new preset and writes the remaining saved entries to user
        /// config.
        /// </summary>
        public bool deleteSetting(string name)
        {
            bool returnValue = false;

            if (name == null || name.Trim() == "") {
                MessageBox.Show("Bitte geben Sie einen Namen der Einstellung ein, die Sie löschen wollen.", "Hinweis!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return returnValue;
            }

            if ((name.Trim().ToLower() == PresetDisabled.ToLower()) || (name.Trim().ToLower() == PresetCreateNew.ToLower()) || (name.Trim().ToLower() == PresetAutomatic.ToLower())) {
                MessageBox.Show("Diese Auswahl kann nicht gelöscht werden.\nBitte wählen Sie eine selbsterstellte Einstellung aus.", "Hinweis!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return returnValue;
            }

            if (MessageBoxResult.Yes == MessageBox.Show("Wollen Sie die gespeicherten Werte von: \"" + name + "\" wirklich löschen?", "Achtung!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation)) {
                // Delete setting to delete in list
                Settings setting = currentSettings.Where(s => s.Name.Trim().ToLower() == name.Trim().ToLower()).FirstOrDefault();
                if (setting == null) {
                    return returnValue;
                }
                currentSettings.Remove(setting);
                comboBoxListSettings.ItemsSource = currentSettings.Select(s => s.Name);
                comboBoxListSettings.SelectedItem = PresetCreateNew;

                // save list to user config
                Properties.Settings.Default.AddressAdjustmentSettings = JsonConvert.SerializeObject(currentSettings.Where(s => (s.Name != PresetDisabled) && (s.Name != PresetCreateNew) && (s.Name != PresetAutomatic)).ToList(), Newtonsoft.Json.Formatting.Indented);
                Properties.Settings.Default.Save();
                MessageBox.Show("Einstellung \"" + name + "\" erfolgreich gelöscht.", "Hinweis!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                returnValue = true;
                return returnValue;
            }
            
            return returnValue;
        }

        /// <summary>
        /// Local name for the setting shape inherited from Document.AddressAdjustmentSettings; it
        /// adds no members and is the type used for JSON.
        /// </summary>
        private class Settings : Document.AddressAdjustmentSettings
        {
        }
    }
}
