/*
 * The data the lorbeVel server's REST API exchanges as JSON (see OpenApiService). Collections are
 * ICollection<T>, which Newtonsoft fills with List<T>.
 */
using System;
using System.Collections.Generic;

namespace ClientOpenApi
{
    /// <summary>
    /// Serialized by JsonConvert with default settings, so the JSON names are the property names as
    /// written, for example "UserName", and a null ClientInfo is sent as a JSON null.
    /// </summary>
    public class LoginModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public ClientInfo ClientInfo { get; set; }
    }

    public class ClientInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// When there is no exact match, Newtonsoft matches JSON names to properties regardless of
    /// case, so an "access_token" field in the answer fills Access_token.
    /// </summary>
    public class LoginResponse
    {
        public string Access_token { get; set; }
        public CoreSystemInfo CoreSystemInfo { get; set; }
    }

    public class ChangePasswordModel
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// Comes inside the login answer. Any list the server leaves out stays null, so each collection
    /// has to be checked before use.
    /// </summary>
    public class CoreSystemInfo
    {
        public ICollection<CountryInfo> Countries { get; set; }
        public ICollection<CoreSystemSetting> Settings { get; set; }
        public ICollection<CoreSystemMessage> Messages { get; set; }
    }

    public class CoreSystemMessage
    {
        public string Level { get; set; }   // "Fehler", "Warnung" or "Information"
        public string Headline { get; set; }
        public string Message { get; set; }
    }

    public class CoreSystemSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class CountryInfo
    {
        public string Name { get; set; }
        public string Iso2 { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>
    /// Newtonsoft reads a byte[] from a base64 string, so PublicKey arrives as the decoded bytes.
    /// </summary>
    public class CoreSystemPublicKey
    {
        public string ContainerName { get; set; }
        public byte[] PublicKey { get; set; }
    }

    /// <summary>
    /// The body of the users/info request.
    /// </summary>
    public class UserInfoRequest
    {
        public string UserName { get; set; }
    }

    /// <summary>
    /// The answer of users/info. Reseller, Company and the three collections stay null when the
    /// JSON lacks them.
    /// </summary>
    public class UserInfo
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public ICollection<OutputInfo> Outputs { get; set; }
        public ICollection<UserSetting> Settings { get; set; }
        public ICollection<RoleInfo> Roles { get; set; }
        public ResellerInfo Reseller { get; set; }
        public CompanyInfo Company { get; set; }
    }

    public class RoleInfo
    {
        public string Name { get; set; }
        public bool Active { get; set; }
    }

    public class ResellerInfo
    {
        public string Name { get; set; }
    }

    public class CompanyInfo
    {
        public string Name { get; set; }
        public string ResellerName { get; set; }
    }

    public class UserSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The payment figures are nullable, so a missing or null value in the answer gives null rather
    /// than 0, and any sum over them has to allow for that.
    /// </summary>
    public class CompanyBillingInfo
    {
        public string PaymentMethod { get; set; }   // "Invoice", "InvoiceWithLimit" or "Prepaid"
        public double? PaymentLimit { get; set; }
        public double? PaymentRunning { get; set; }
        public double? PaymentBalance { get; set; }
        public double? PaymentWarning { get; set; }
    }

    public class OutputInfo
    {
        public string Name { get; set; }
        public ICollection<OutputSetting> Settings { get; set; }
        public ICollection<OutputGlobalSetting> GlobalSettings { get; set; }
    }

    public class OutputSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class OutputGlobalSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The features call returns a list of these. Enabled and Settings are separate fields, so a
    /// feature can arrive with settings while Enabled is false.
    /// </summary>
    public class FeatureInfo
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public ICollection<FeatureSetting> Settings { get; set; }
    }

    public class FeatureSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    // An area of the page in mm; Type holds a ContentAreaType name.
    public class OutputArea
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }

    /// <summary>
    /// JsonConvert writes every byte[] as a base64 string, so PdfContent goes out as text.
    /// </summary>
    public class LetterClassic
    {
        public byte[] PdfContent { get; set; }
        public bool Colored { get; set; }
        public bool Duplex { get; set; }
        public string Company { get; set; }
        public string Salutation { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PostOfficeBox { get; set; }
        public string StreetName { get; set; }
        public string HouseNumber { get; set; }
        public string AddressAddon { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Subject { get; set; }
    }

    public class DocumentInfo
    {
        /// <summary>
        /// GetDocumentContentAsync puts this long into the URL path; an id of 42 gives the path
        /// documents/42/content.
        /// </summary>
        public long DocumentId { get; set; }
        public string Status { get; set; }   // e.g. "cached", "fax_sent"
        public string OutputName { get; set; }
        public DocumentAddress Address { get; set; }
        public byte[] PdfContent { get; set; }
        public ICollection<DocumentOption> DocumentOptions { get; set; }
        public ICollection<DocumentLog> DocumentLogs { get; set; }
        // Filled in the postal outbox list (GetDocumentInfosAsync).
        public DateTime? CreatedDate { get; set; }
        /// <summary>
        /// A null or missing field leaves these dates without a value instead of DateTime.MinValue.
        /// </summary>
        public DateTime? SentDate { get; set; }
        public string Username { get; set; }
        public int Pages { get; set; }
        public int Sheets { get; set; }
        public double? Price { get; set; }
    }

    public class DocumentAddress
    {
        public string Sender { get; set; }
        public string Receiver { get; set; }
        public string Company { get; set; }
        public string Salutation { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PostOfficeBox { get; set; }
        public string StreetName { get; set; }
        public string HouseNumber { get; set; }
        public string AddressAddon { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string CountryIso { get; set; }
        public string Full { get; set; }
    }

    public class DocumentOption
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class DocumentLog
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Carried by both SendDocumentEncryptedModel and SendFaxEncryptedRequest; its byte arrays
    /// travel as base64 strings.
    /// </summary>
    public class DocumentEncryptionInfo
    {
        public string ContainerName { get; set; }
        public byte[] Checksum { get; set; }
        public long Length { get; set; }
        public byte[] Parameters { get; set; }
    }

    public class SendDocumentEncryptedModel
    {
        public DocumentInfo DocumentInfo { get; set; }
        public DocumentEncryptionInfo EncryptionInfo { get; set; }
    }

    public class SendFaxEncryptedRequest
    {
        public DocumentInfo DocumentInfo { get; set; }
        public DocumentEncryptionInfo EncryptionInfo { get; set; }
        /// <summary>
        /// One request carries a single DocumentInfo and its encryption info for all the numbers in
        /// this list.
        /// </summary>
        public ICollection<string> FaxNumbers { get; set; }
    }

    public class DocumentInfoShort
    {
        /// <summary>
        /// The answer of documents/prices is keyed by string, so the prices for an entry with
        /// DocumentId 42 are found under "42".
        /// </summary>
        public long DocumentId { get; set; }
        public string OutputName { get; set; }
        public bool Optimize { get; set; }
        public int PagesCount { get; set; }
        public int PagesCountDuplex { get; set; }
        public int AttachementPagesCount { get; set; }
        public string ZipCode { get; set; }
        public string CountryIso { get; set; }
        public string Bzl { get; set; }
        public string Pza { get; set; }
    }

    // Prices by "<Duplex>_<Colored>" key, e.g. "True_False".
    public class DocumentPredictedPricesWithTax
    {
        /// <summary>
        /// bool.ToString gives "True" and "False" with a capital letter, so the key is Duplex + "_"
        /// + Colored; a coloured single-sided letter gives "False_True".
        /// </summary>
        public IDictionary<string, DocumentPrices> Default { get; set; }
        /// <summary>
        /// A second dictionary of the same type; either dictionary is null when the JSON lacks it.
        /// </summary>
        public IDictionary<string, DocumentPrices> Optimized { get; set; }
    }

    public class DocumentPrices
    {
        /// <summary>
        /// Both prices are nullable, so a missing or null price stays null rather than 0.
        /// </summary>
        public double? Price { get; set; }
        public double? PriceWithTax { get; set; }
    }
}
