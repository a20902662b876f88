/*
 * What the manual send stores as JSON next to each PDF of a session (<pdf>.json) and auto mode reads
 * back: the recipient and sender address of the letter and, for a letter that may not be sent, its
 * error messages. ErrorMessages starts empty, so the file of a valid letter reads back with no errors.
 */
using System.Collections.Generic;

namespace Client.Model
{
    public class DocumentMetaData
    {
        public List<Client.Businesslogic.Document.ErrorMessage> ErrorMessages { get; set; } = new List<Client.Businesslogic.Document.ErrorMessage>();
        public string PostalAddress { get; set; }
        public string PostalSender { get; set; }
    }
}
