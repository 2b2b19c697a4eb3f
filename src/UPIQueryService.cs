// The SOAP client proxy of the person-identification service, as a web reference generates it:
// the service class and the request and reply types that UPIQuery uses.
using System;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace UPIQuery.UPIQueryService
{
    /// <summary>
    /// Binds the proxy to the service's SOAP binding, and Namespace is also the XML namespace of
    /// every request and reply element.
    /// </summary>
    [WebServiceBinding(Name = "UPIQueryServiceBinding", Namespace = UPIQueryService.Namespace)]
    public class UPIQueryService : SoapHttpClientProtocol
    {
        public const string Namespace = "urn:UPIQueryService";

        /// <summary>
        /// The endpoint is the appSettings key UPIQueryServiceUrl of the calling program, else this machine.
        /// </summary>
        public UPIQueryService()
        {
            // Only a missing key falls back to the local address, while an empty value is kept as
            // the Url.
            Url = ConfigurationManager.AppSettings["UPIQueryServiceUrl"] ?? "http://localhost:8088/UPIQueryService/";
        }

        /// <summary>
        /// Bare literal style sends the request object itself as the body element, with no wrapper
        /// named after the operation, and the first argument is the SOAPAction.
        /// </summary>
        [SoapDocumentMethod("getInfoPerson", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("getInfoPersonResponse", Namespace = Namespace)]
        public getInfoPersonResponseType getInfoPerson([XmlElement(Namespace = Namespace)] getInfoPersonRequestType getInfoPersonRequest)
        {
            // Invoke returns the reply's values as an array, and with one bare return element the
            // reply is its first entry.
            return (getInfoPersonResponseType)Invoke("getInfoPerson", new object[] { getInfoPersonRequest })[0];
        }

        [SoapDocumentMethod("searchPerson", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("searchPersonResponse", Namespace = Namespace)]
        public searchPersonResponseType searchPerson([XmlElement(Namespace = Namespace)] searchPersonRequestType searchPersonRequest)
        {
            return (searchPersonResponseType)Invoke("searchPerson", new object[] { searchPersonRequest })[0];
        }
    }

    public class getInfoPersonRequestType
    {
        public ulong ahvvn;
    }

    public class getInfoPersonResponseType
    {
        public ulong InputAhvvn;
        public DateTime timestamp;

        /// <summary>
        /// Item holds whichever element the reply carries: "accepted" is read as
        /// getInfoPersonResponseTypeAccepted and "refused" as getInfoPersonResponseTypeRefused, so
        /// readers test its type.
        /// </summary>
        [XmlElement("accepted", typeof(getInfoPersonResponseTypeAccepted))]
        [XmlElement("refused", typeof(getInfoPersonResponseTypeRefused))]
        public object Item;
    }

    public class getInfoPersonResponseTypeAccepted
    {
        public ulong latestAhvvn;
        public valuesStoredUnderAhvvn_Type valuesStoredUnderAhvvn;
    }

    public class getInfoPersonResponseTypeRefused
    {
        public int reason;
        public string detailedReason;
    }

    /// <summary>
    /// A person's values, under the names and types of the search criteria.
    /// </summary>
    public class valuesStoredUnderAhvvn_Type
    {
        public string officialName;
        public string firstNames;
        public string originalName;
        public sexType? sex;
        public datePartiallyKnownType dateOfBirth;
        public placeOfBirthType placeOfBirth;
        public searchPersonRequestTypeNationality nationality;
    }

    /// <summary>
    /// A search request carries exactly the fields stored under a number, so each criterion
    /// compares with the same field of a person.
    /// </summary>
    public class searchPersonRequestType : valuesStoredUnderAhvvn_Type
    {
    }

    public enum sexType
    {
        [XmlEnum("1")]
        Item1,
        [XmlEnum("2")]
        Item2,
    }

    public class datePartiallyKnownType
    {
        /// <summary>
        /// This is a choice with a single option: Item holds a DateTime written as the xs:date
        /// element yearMonthDay, and the default value of ItemElementName already names it.
        /// </summary>
        [XmlElement("yearMonthDay", typeof(DateTime), DataType = "date")]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;

        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    public enum ItemChoiceType
    {
        yearMonthDay,
    }

    public class placeOfBirthType
    {
        [XmlElement("swissTown", typeof(placeOfBirthTypeSwissTown))]
        [XmlElement("foreignCountry", typeof(placeOfBirthTypeForeignCountry))]
        public object Item;
    }

    public class placeOfBirthTypeSwissTown
    {
        [XmlElement("municipalityName", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;

        [XmlIgnore]
        public ItemChoiceType2 ItemElementName;
    }

    public enum ItemChoiceType2
    {
        municipalityName,
    }

    public enum birthplaceTypeSwissTownCountry
    {
        CH,
    }

    public class placeOfBirthTypeForeignCountry
    {
        public string foreignBirthTown;
        public string country;
    }

    public class searchPersonRequestTypeNationality
    {
        public string countryId;
    }

    public class searchPersonResponseType
    {
        [XmlElement("accepted", typeof(searchPersonResponseTypeAccepted))]
        [XmlElement("refused", typeof(searchPersonResponseTypeRefused))]
        public object Item;
    }

    public class searchPersonResponseTypeAccepted
    {
        [XmlElement("found", typeof(searchPersonResponseTypeAcceptedFound))]
        [XmlElement("maybeFound", typeof(searchPersonResponseTypeAcceptedMaybeFound))]
        [XmlElement("notFound", typeof(string))]
        public object Item;
    }

    public class searchPersonResponseTypeAcceptedFound
    {
        public ulong ahvvn;
        public valuesStoredUnderAhvvn_Type valuesStoredUnderAhvvn;
    }

    public class searchPersonResponseTypeAcceptedMaybeFound
    {
        /// <summary>
        /// Candidates are written as repeated candidate elements with no wrapper element around
        /// them.
        /// </summary>
        [XmlElement("candidate")]
        public searchPersonResponseTypeAcceptedMaybeFoundCandidate[] candidate;
    }

    public class searchPersonResponseTypeAcceptedMaybeFoundCandidate : searchPersonResponseTypeAcceptedFound
    {
    }

    /// <summary>
    /// A search refusal has the info refusal's code and detail, plus a comment.
    /// </summary>
    public class searchPersonResponseTypeRefused : getInfoPersonResponseTypeRefused
    {
        public string comment;
    }
}
