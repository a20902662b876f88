/*
 * A modal form collects colour, duplex and the record range for a merge send, starting from values
 * the caller remembered. It reads the active document's record count when it is built and uses
 * that count as the upper bound of both range fields. Its handlers keep the start no greater than
 * the end, and they select the "all" option exactly when the range covers record 1 through the
 * count. The caller reads the getters after ShowDialog returns; GetAction tells whether the Send
 * button closed the form.
 */
using System;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace WordAddIn_eN_xml
{
    /// <summary>
    /// Dialog für die lorbeVel Serienbrief Parameter
    /// </summary>
    public partial class SerienBriefSendDialog : Form
    {
        /// <summary>
        /// Geöffnetes Word-Dokument
        /// </summary>
        private Word.Document doc;
        /// <summary>
        /// Anzahl vorhandener Briefe in der Datenbank
        /// </summary>
        private int lettersCount;
        /// <summary>
        /// Defaults to None, so closing through the title bar also reports None; only the Send
        /// button sets Send.
        /// </summary>
        private Action action;

        /// <summary>
        /// Aktion, welche aus dem Dialog heraus durchgeführt werden soll
        /// </summary>
        public enum Action
        {
            None,
            Validate,
            Send
        }

        /// <summary>
        /// Konstruktor für den Serienbriefdialog.
        /// </summary>
        /// <param name="colored">true = Farbdruck verwenden, false = Monochrom verwenden</param>
        /// <param name="duplex">true = Duplex (beidseitig) Ausdruck</param>
        /// <param name="sendAll">true = alle Briefe versenden, false = nur bestimmte Briefe versenden</param>
        /// <param name="from">welcher Datensatz-Nr. soll die Ausgabe starten mit welcher Nummer</param>
        /// <param name="to">wo soll die Ausgabe aufhören -1 = Dokumentgrenze</param>
        public SerienBriefSendDialog(bool colored = false, bool duplex = false, bool sendAll = true, int from = 1, int to = -1)
        {
            // The record count is read once, at construction; it bounds both spinners and defines
            // what "all" means.
            doc = Globals.ThisAddIn.Application.ActiveDocument;
            lettersCount = doc.MailMerge.DataSource.RecordCount;

            // Must run before any control is touched, because it creates the controls and attaches
            // the ValueChanged handlers.
            InitializeComponent();

            checkBoxIsColored.Checked = colored;
            checkBoxIsDuplex.Checked  = duplex;

            if (sendAll)
            {
                radioButtonSendAll.Checked = true;
            }
            else
            {
                radioButtonSendSelected.Checked = true;
            }
            radioButtonSendAll.Text = "Alle Briefe versenden";
            
            // -1 means "through the last record", e.g. 12 records give a "to" value of 12.
            if (to == -1)
            {
                to = lettersCount;
            }
            // Maximum is raised before Value is set, because the designer leaves it at 1 and
            // NumericUpDown throws for a value above Maximum.
            numericUpDownFrom.Maximum = lettersCount;
            numericUpDownTo.Maximum = lettersCount;

            // Setting the values fires the ValueChanged handlers, which derive the radio choice
            // from the range again, e.g. with 12 records, from 1 and to raised from 1 to 12, "all"
            // ends up selected even if sendAll was false. A range remembered from a document with
            // more records is cut to this document's count.
            numericUpDownFrom.Value = Math.Min(from, lettersCount);
            numericUpDownTo.Value = Math.Min(to, lettersCount);
            
        }

        /// <summary>
        /// Liefert eingestellte Eigenschaft Farbdruck
        /// </summary>
        /// <returns>true = Farbdruck</returns>
        public bool GetColored()
        {
            return checkBoxIsColored.Checked;
        }

        /// <summary>
        /// Liefert eingestellte Eigenschaft Duplex beidseitig oder nicht
        /// </summary>
        /// <returns>true = duplex</returns>
        public bool GetDuplex()
        {
            return checkBoxIsDuplex.Checked;
        }

        /// <summary>
        /// Liefert eingestellte Eigenschaft alle Briefe versenden
        /// </summary>
        /// <returns>true = alle</returns>
        public bool GetSendAll()
        {
            return radioButtonSendAll.Checked;
        }

        /// <summary>
        /// Liefert eingestellte Eigenschaft Briefnummer von
        /// </summary>
        /// <returns></returns>
        public int GetFrom()
        {
            // Values stay between 1 and the record count, the spinner's Minimum and Maximum.
            return (int)numericUpDownFrom.Value;
        }

        /// <summary>
        /// Liefert eingestellte Eigenschaft Briefnummer bis
        /// </summary>
        /// <returns></returns>
        public int GetTo()
        {
            return (int)numericUpDownTo.Value;
        }

        /// <summary>
        /// Liefert eingestellte Eigenschaft Versandoption gewählt
        /// </summary>
        /// <returns></returns>
        public Action GetAction()
        {
            return action;
        }

        /// <summary>
        /// Setzt Eigenschaft Farbdruck
        /// </summary>
        public void SetColored(bool colored)
        {
            checkBoxIsColored.Checked = colored;
        }

        /// <summary>
        /// Setzt Eigenschaft Duplex beidseitig oder nicht
        /// </summary>
        public void SetDuplex(bool duplex)
        {
            checkBoxIsDuplex.Checked = duplex;
        }

        /// <summary>
        /// Setzt Eigenschaft alle Briefe versenden
        /// </summary>
        public void SetSendAll(bool sendAll)
        {
            if (sendAll)
            {
                radioButtonSendAll.Checked = true;
            }
            else
            {
                radioButtonSendSelected.Checked = true;
            }
        }

        /// <summary>
        /// Wert von oder bis überprüfen von geändert
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numericUpDownFrom_ValueChanged(object sender, EventArgs e)
        {
            // Raising "from" above "to" pulls "to" up with it, e.g. to 5 and from set to 7 makes
            // to 7; that assignment fires the other handler, whose check then finds the two equal.
            if ((int)numericUpDownFrom.Value > (int)numericUpDownTo.Value)
            {
                numericUpDownTo.Value = numericUpDownFrom.Value;
            }
            CheckSendAll();
        }

        /// <summary>
        /// Wert von oder bis überprüfen bis geändert
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numericUpDownTo_ValueChanged(object sender, EventArgs e)
        {
            // The mirror case: lowering "to" below "from" pulls "from" down to match.
            if ((int)numericUpDownFrom.Value > (int)numericUpDownTo.Value)
            {
                numericUpDownFrom.Value = numericUpDownTo.Value;
            }
            CheckSendAll();
        }
        
        /// <summary>
        /// Selects "all" when the range is 1 through the count and the explicit range option
        /// otherwise, so the radio buttons follow the spinners.
        /// </summary>
        private void CheckSendAll()
        {
            if (numericUpDownFrom.Value == 1 && numericUpDownTo.Value == lettersCount)
            {
                radioButtonSendAll.Checked = true;
            }
            else
            {
                radioButtonSendSelected.Checked = true;
            }
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            // Close ends ShowDialog; the caller then reads this action.
            action = Action.Send;
            Close();
        }

        private void buttonValidate_Click(object sender, EventArgs e)
        {
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Pressing Escape also lands here, because this button is the form's CancelButton.
            action = Action.None;
            Close();
        }
    }
}
