/*
 * Wraps a SOAP person-register service (UPIQueryService) behind static calls that return simple
 * result objects. getInfoPerson and searchPerson each build a client with credentials, proxy and
 * an optional URL override, turn caller input into a request, send it, and pass the response to
 * CreateUpiInfoPerson or CreateUpiSearchPersonResult. Those factories tell accepted from refused
 * replies by the runtime type of the response Item. For a refusal they ask Repository.BoUPIQuery
 * for a localized message and fall back to the raw reason text. Authenticate only checks that the
 * service address answers with the given credentials.
 */
using Concevis.Data.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UPIQuery.UPIQueryService;
using System.Web.Services.Protocols;

namespace UPIQuery
{
    /// <summary>
    /// Result of one getInfoPerson call, filled by CreateUpiInfoPerson; the public fields are set
    /// directly there rather than through the properties.
    /// </summary>
    public class UPIInfoPerson : IUPIPerson
    {
        public DateTime m_timestamp;
        public ulong m_InputAHVN;
        public bool m_Accepted;

        /// <summary>
        /// Set only when the reply was accepted, so every property that reads through it is usable
        /// only while Accepted is true.
        /// </summary>
        public getInfoPersonResponseTypeAccepted m_getInfoPersonResponseAccepted;
        /// <summary>
        /// Set only when the reply was refused; the readable message derived from it is kept in
        /// m_sRefusedReason.
        /// </summary>
        public getInfoPersonResponseTypeRefused m_getInfoPersonResponseRefused;
        private string m_sRefusedReason;

        public UPIInfoPerson()
        {
        }

        /// <summary>
        /// Reads and writes through m_getInfoPersonResponseAccepted, so a refused result has
        /// nothing behind this property.
        /// </summary>
        public UPIQueryService.valuesStoredUnderAhvvn_Type ValuesStoredUnderAhvvn
        {
            get
            {
                return m_getInfoPersonResponseAccepted.valuesStoredUnderAhvvn;
            }
            set
            {
                m_getInfoPersonResponseAccepted.valuesStoredUnderAhvvn = value;
            }
        }

        public string RefusedReason
        {
            get
            {
                return m_sRefusedReason;
            }
            set
            {
                m_sRefusedReason = value;
            }
        }

        /// <summary>
        /// Aktuelle AHV-Nr13
        /// -> aufgrund Konsistenz zum Suchergebnis als "latestAhvn" implementiert
        /// </summary>
        public ulong latestAhvvn
        {
            get
            {
                return m_getInfoPersonResponseAccepted.latestAhvvn;
            }
            set
            {
                m_getInfoPersonResponseAccepted.latestAhvvn = value;
            }
        }

        /// <summary>
        /// Anfrage akzeptiert/erlaubt
        /// </summary>
        public bool Accepted
        {
            get
            {
                return m_Accepted;
            }
            set
            {
                m_Accepted = value;
            }
        }
    }

    /// <summary>
    /// One person from a search reply, holding the number and stored values taken from a found
    /// entry or candidate.
    /// </summary>
    public class UPISearchPerson : IUPIPerson
    {
        private ulong ahvvn;
        private UPIQueryService.valuesStoredUnderAhvvn_Type valuesStoredUnderAhvvn;

        /// <summary>
        /// Keeps the references it is given; the stored-values object is shared with the service
        /// response, not copied.
        /// </summary>
        public UPISearchPerson(ulong ahvvn, UPIQueryService.valuesStoredUnderAhvvn_Type valuesStoredUnderAhvvn)
        {
            this.ahvvn = ahvvn;
            this.valuesStoredUnderAhvvn = valuesStoredUnderAhvvn;
        }

        public ulong latestAhvvn
        {
            get
            {
                return this.ahvvn;
            }
            set
            {
                this.ahvvn = value;
            }
        }

        public UPIQueryService.valuesStoredUnderAhvvn_Type ValuesStoredUnderAhvvn
        {
            get
            {
                return this.valuesStoredUnderAhvvn;
            }
            set
            {
                this.valuesStoredUnderAhvvn = value;
            }
        }

        /// <summary>
        /// Anfrage akzeptiert/erlaubt
        /// </summary>
        public bool Accepted { get; set; }

        public string RefusedReason { get; set; }
    }

    /// <summary>
    /// Result of searchPerson; a new instance means "not found, no people, no reason" until a
    /// factory fills it.
    /// </summary>
    public class UPISearchPersonResult
    {
        private string sRefusedReason;
        /// <summary>
        /// Created once and exposed only through a getter, so callers fill it by adding to
        /// PersonList rather than by replacing it.
        /// </summary>
        private List<UPISearchPerson> listSearchPersonFound = new List<UPISearchPerson>();
        /// <summary>
        /// Stays NOT_FOUND when the reply carries neither an accepted nor a refused item.
        /// </summary>
        private UPISearchPersonResponseType m_eSearchResult = UPISearchPersonResponseType.NOT_FOUND;

        public UPISearchPersonResult()
        {
        }

        public List<UPISearchPerson> PersonList
        {
            get
            {
                return listSearchPersonFound;
            }
        }

        public UPISearchPersonResponseType SearchResult
        {
            get
            {
                return m_eSearchResult;
            }
            set
            {
                m_eSearchResult = value;
            }
        }

        public string RefusedReason
        {
            get
            {
                return sRefusedReason;
            }
            set
            {
                sRefusedReason = value;
            }
        }
    }

    /// <summary>
    /// Parameter für searchPerson
    /// </summary>
    public class UPISearchPersonParams : IUpiSearchPersonParameter
    {
        #region IUpiSearchPersonParameter Members

        public string OfficialName { get; set; }
        public string Firstnames { get; set; }
        public string OriginalName { get; set; }
        public string Sex { get; set; }
        public string PlaceOfBirth { get; set; }
        public string CountryOfBirth { get; set; }
        public string Nationality { get; set; }
        public DateTime? DateOfBirth { get; set; }

        #endregion
    }

    /// <summary>
    /// Static entry points; nothing is cached between calls, and each call creates its own service
    /// client.
    /// </summary>
    public class UPIQuery
    {
        /// <summary>
        /// Service-Methoden, nach denen die Fehlermeldungen aufgelöst werden
        /// </summary>
        public enum enumServiceMethods
        {
            /// <summary>
            /// Member names are passed as strings to the error-message lookup, so renaming a member
            /// changes the key that lookup receives.
            /// </summary>
            GetInfoPerson,
            SearchPerson,
        }

        /// <summary>
        /// sAHVN13 must not be null, since Replace is called on it before any check. An empty sUrl
        /// keeps the client's built-in address.
        /// </summary>
        public static UPIInfoPerson getInfoPerson(string sUPIServiceUser, string sUPIServicePassword, string sAHVN13, CDbValueInt32 nSpracheId, CDbObjectFactory dbObjectFactory, System.Net.IWebProxy proxy, string sUrl)
        {
            UPIInfoPerson upiInfoPerson = new UPIInfoPerson();

            UPIQueryService.UPIQueryService service = new UPIQueryService.UPIQueryService();
            if (!string.IsNullOrWhiteSpace(sUrl))
            {
                service.Url = sUrl;
            }

            service.Credentials = new NetworkCredential(sUPIServiceUser, sUPIServicePassword);
            service.Proxy = proxy;

            // Separators are removed so that a formatted number like 123.4567.8901.23 becomes
            // 1234567890123 before parsing.
            sAHVN13 = sAHVN13.Replace(".", "");
            sAHVN13 = sAHVN13.Replace(System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator, string.Empty);

            UPIQueryService.getInfoPersonRequestType request = new UPIQueryService.getInfoPersonRequestType();

            ulong resultAHV;
            // TryParse fails on letters, an empty string or a value beyond ulong range, and then
            // no request is sent at all.
            if (ulong.TryParse(sAHVN13, out resultAHV))
            {
                request.ahvvn = resultAHV;
                upiInfoPerson = CreateUpiInfoPerson(service.getInfoPerson(request), nSpracheId, dbObjectFactory);
            }
            else
            {
                // The message shows the number after the dots were removed, not the caller's
                // original text.
                throw new InvalidCastException(string.Format("Input AHVN13 is of invalid format: {0}", sAHVN13));
            }

            return upiInfoPerson;
        }

        /// <summary>
        /// Also usable on its own with a response obtained elsewhere, since it reads only the
        /// response and the lookup arguments.
        /// </summary>
        public static UPIInfoPerson CreateUpiInfoPerson(getInfoPersonResponseType getInfoPersonResponse, CDbValueInt32 nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            UPIInfoPerson upiInfoPerson = new UPIInfoPerson();

            upiInfoPerson.m_InputAHVN = getInfoPersonResponse.InputAhvvn;
            upiInfoPerson.m_timestamp = getInfoPersonResponse.timestamp;

            // The exact runtime type picks the branch; any Item that is not exactly the accepted
            // type goes to the refused cast.
            if (getInfoPersonResponse.Item.GetType() == typeof(getInfoPersonResponseTypeAccepted)) //erfolgreich gefunden
            {
                upiInfoPerson.m_Accepted = true;
                upiInfoPerson.m_getInfoPersonResponseAccepted = (getInfoPersonResponseTypeAccepted)getInfoPersonResponse.Item;
                upiInfoPerson.RefusedReason = string.Empty; //bei Erfolg kann kein Refused-Grund vorliegen -> mal sicherheitshalber auf leer setzen
            }
            else //nicht gefunden
            {
                upiInfoPerson.m_Accepted = false;
                upiInfoPerson.m_getInfoPersonResponseRefused = (getInfoPersonResponseTypeRefused)getInfoPersonResponse.Item;
                // The refused part becomes a display string here, so callers read RefusedReason
                // instead of the raw response.
                upiInfoPerson.RefusedReason = GetInfoPersonRefusedReason(upiInfoPerson.m_getInfoPersonResponseRefused, nSpracheId, dbObjectFactory);
            }
            return upiInfoPerson;
        }

        /// <summary>
        /// Every criterion is optional. Null or empty strings are skipped, and the service is
        /// called only when at least one criterion ends up in the request.
        /// </summary>
        public static UPISearchPersonResult searchPerson(string sUPIServiceUser, string sUPIServicePassword, UPISearchPersonParams searchParams, CDbValueInt32 nSpracheId, CDbObjectFactory dbObjectFactory, System.Net.IWebProxy proxy, string sUrl)
        {
            UPIQueryService.UPIQueryService service = new UPIQueryService.UPIQueryService();
            if (!string.IsNullOrWhiteSpace(sUrl))
            {
                service.Url = sUrl;
            }
            
            service.Credentials = new NetworkCredential(sUPIServiceUser, sUPIServicePassword);
            service.Proxy = proxy;

            UPISearchPersonResult upiSearchPersonResult = new UPISearchPersonResult();

            UPIQueryService.searchPersonRequestType request = new UPIQueryService.searchPersonRequestType();

            // Set by each criterion that is actually copied into the request; it decides between a
            // service call and NO_SEARCH_CRITERIUM.
            bool bAtleastOneParamIsSetup = false;

            if (searchParams.OfficialName != null && searchParams.OfficialName.Length > 0)
            {
                request.officialName = searchParams.OfficialName;
                bAtleastOneParamIsSetup = true;
            }                

            if (searchParams.Firstnames != null && searchParams.Firstnames.Length > 0)
            {
                request.firstNames = searchParams.Firstnames;
                bAtleastOneParamIsSetup = true;
            }

            if (searchParams.OriginalName != null && searchParams.OriginalName.Length > 0)
            {
                request.originalName = searchParams.OriginalName;
                bAtleastOneParamIsSetup = true;
            }

            // A given date is always sent as a full year-month-day choice; partial dates cannot be
            // expressed through these parameters.
            if (searchParams.DateOfBirth != null)
            {
                datePartiallyKnownType datePartiallyKnown = new datePartiallyKnownType();
                datePartiallyKnown.ItemElementName = ItemChoiceType.yearMonthDay;
                // The nullable DateTime is boxed as the choice item, and ItemElementName tells the
                // serializer which element it stands for.
                datePartiallyKnown.Item = searchParams.DateOfBirth;

                request.dateOfBirth = datePartiallyKnown;
                bAtleastOneParamIsSetup = true;
            }

            if (searchParams.Sex != null && searchParams.Sex.Length > 0)
            {
                // Compared against the enum member names with case ignored; a Sex value matching
                // neither is dropped without counting as a criterion.
                if (searchParams.Sex.ToLower() == sexType.Item1.ToString().ToLower()) //männlich
                {
                    request.sex = sexType.Item1;
                    bAtleastOneParamIsSetup = true;
                }
                else if (searchParams.Sex.ToLower() == sexType.Item2.ToString().ToLower()) //weiblich
                {
                    request.sex = sexType.Item2;
                    bAtleastOneParamIsSetup = true;
                }
            }

            // Without a semicolon the place of birth is ignored entirely. Example: "Bern; CH"
            // splits into "Bern" and " CH", which trims to "CH"; parts after a second semicolon
            // are ignored.
            if (searchParams.PlaceOfBirth != null && searchParams.PlaceOfBirth.Length > 0 && searchParams.PlaceOfBirth.Contains(";")) // "Ort;Land"
            {
                string[] split = searchParams.PlaceOfBirth.Split(new char[] { ';' });
                // Only the country part is trimmed; the town keeps any surrounding spaces.
                string townOrCommuneBirth = split[0];
                string countryBirth = split[1].Trim();

                placeOfBirthType placeOfBirth = new placeOfBirthType();
                // Matches only the exact text "CH" after trimming; any other value, including
                // lowercase "ch", is treated as a foreign country.
                if (countryBirth == birthplaceTypeSwissTownCountry.CH.ToString())
                {
                    placeOfBirthTypeSwissTown swissTown = new placeOfBirthTypeSwissTown();
                    swissTown.Item = townOrCommuneBirth;
                    swissTown.ItemElementName = ItemChoiceType2.municipalityName;
                    placeOfBirth.Item = swissTown;
                }
                else
                {
                    placeOfBirthTypeForeignCountry foreignTownCountry = new placeOfBirthTypeForeignCountry();
                    foreignTownCountry.foreignBirthTown = townOrCommuneBirth;
                    foreignTownCountry.country = countryBirth;
                    placeOfBirth.Item = foreignTownCountry;
                }

                request.placeOfBirth = placeOfBirth;
                bAtleastOneParamIsSetup = true;
            }

            if (searchParams.Nationality != null && searchParams.Nationality.Length > 0) // => "Staatscode"
            {
                searchPersonRequestTypeNationality nationality = new searchPersonRequestTypeNationality();
                // The value goes into countryId unchanged, with no check of its format.
                nationality.countryId = searchParams.Nationality;
                request.nationality = nationality;
                bAtleastOneParamIsSetup = true;
            }

            if (bAtleastOneParamIsSetup)
            {
                // The result object created above is replaced by the one the factory builds from
                // the reply.
                upiSearchPersonResult = CreateUpiSearchPersonResult(service.searchPerson(request), nSpracheId, dbObjectFactory);
            }
            else
            {
                // No request is sent in this case, and PersonList stays empty.
                upiSearchPersonResult.SearchResult = UPISearchPersonResponseType.NO_SEARCH_CRITERIUM;
            }

            return upiSearchPersonResult;
        }

        /// <summary>
        /// Maps the nested reply onto three outcomes. Example: an accepted reply with a maybe-found
        /// list of three candidates gives three people and MORE_PERSONS, and a refused reply gives
        /// an empty list, NOT_FOUND and a reason.
        /// </summary>
        public static UPISearchPersonResult CreateUpiSearchPersonResult(searchPersonResponseType searchPersonResponse, CDbValueInt32 nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            UPISearchPersonResult upiSearchPersonResult = new UPISearchPersonResult();

            if (searchPersonResponse.Item.GetType() == typeof(searchPersonResponseTypeAccepted)) //erfolgreich gefunden
            {
                searchPersonResponseTypeAccepted personResponseTypeAccepted = (searchPersonResponseTypeAccepted)searchPersonResponse.Item;

                // An accepted reply carries a second choice: a single certain hit, a candidate
                // list, or neither.
                if (personResponseTypeAccepted.Item.GetType() == typeof(searchPersonResponseTypeAcceptedFound))
                {
                    searchPersonResponseTypeAcceptedFound found = (searchPersonResponseTypeAcceptedFound)personResponseTypeAccepted.Item;

                    UPISearchPerson upiSearchPerson = new UPISearchPerson(found.ahvvn, found.valuesStoredUnderAhvvn);
                    upiSearchPersonResult.PersonList.Add(upiSearchPerson);
                    upiSearchPersonResult.SearchResult = UPISearchPersonResponseType.EXACT_ONE_PERSON;
                    // Setting Accepted after the Add still affects the listed person, because the
                    // list holds the same object.
                    upiSearchPerson.Accepted = true;
                }
                else if (personResponseTypeAccepted.Item.GetType() == typeof(searchPersonResponseTypeAcceptedMaybeFound))
                {
                    searchPersonResponseTypeAcceptedMaybeFound maybeFound = (searchPersonResponseTypeAcceptedMaybeFound)personResponseTypeAccepted.Item;

                    foreach (searchPersonResponseTypeAcceptedMaybeFoundCandidate candidate in maybeFound.candidate)
                    {
                        UPISearchPerson upiSearchPerson = new UPISearchPerson(candidate.ahvvn, candidate.valuesStoredUnderAhvvn);
                        upiSearchPerson.Accepted = true;
                        upiSearchPersonResult.PersonList.Add(upiSearchPerson);
                    }

                    // MORE_PERSONS is set whatever the candidate count, even when the list holds
                    // one candidate or none.
                    upiSearchPersonResult.SearchResult = UPISearchPersonResponseType.MORE_PERSONS;
                }
                else // nicht gefunden
                {
                    // Accepted but neither kind of hit means the service found nobody, which is
                    // reported like an unknown person.
                    upiSearchPersonResult.SearchResult = UPISearchPersonResponseType.NOT_FOUND;
                }

            }
            else if (searchPersonResponse.Item.GetType() == typeof(searchPersonResponseTypeRefused)) //abgelehnt
            {
                searchPersonResponseTypeRefused personResponseTypeRefused = (searchPersonResponseTypeRefused)searchPersonResponse.Item;

                // A refusal is reported as NOT_FOUND too; callers tell it apart from a true miss
                // only by a non-empty RefusedReason.
                upiSearchPersonResult.RefusedReason = GetSearchPersonRefusedReason(personResponseTypeRefused, nSpracheId, dbObjectFactory);

                upiSearchPersonResult.SearchResult = UPISearchPersonResponseType.NOT_FOUND;

            }

            return upiSearchPersonResult;
        }

        /// <summary>
        /// Always uses the client's default address, as there is no URL parameter. Credentials are
        /// copied into a new NetworkCredential before use.
        /// </summary>
        public static bool Authenticate(NetworkCredential credentials, IWebProxy proxy)
        {
            bool success = false;

            UPIQueryService.UPIQueryService service = new UPIQueryService.UPIQueryService();

            service.Credentials = new NetworkCredential(credentials.UserName, credentials.Password);
            service.Proxy = proxy;

            // A plain web request to the service URL is used instead of a SOAP call, so any
            // successful HTTP response counts.
            WebRequest webRequest = WebRequest.Create(new Uri(service.Url));
            // The timeout is in milliseconds, so the check gives up after 15 seconds.
            webRequest.Timeout = 15000;
            webRequest.Proxy = service.Proxy;
            webRequest.Credentials = service.Credentials;

            try
            {
                // The response is closed at once, and its content is not looked at. Reaching the
                // service is all that counts.
                webRequest.GetResponse().Close();
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Auflösung des refused-Grunds als Code
        /// </summary>
        /// <param name="refused"></param>
        /// <param name="nSpracheId"></param>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        private static string GetSearchPersonRefusedReason(searchPersonResponseTypeRefused refused, CDbValueInt32 nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            string res = string.Empty;

            if (refused != null)
            {
                // The method name makes the lookup key, so the same reason code can map to
                // different texts for search and info calls.
                res = Repository.BoUPIQuery.GetUPIFehlermeldung(refused.reason, enumServiceMethods.SearchPerson.ToString(), nSpracheId, dbObjectFactory);
                if (string.IsNullOrWhiteSpace(res))
                {
                    // Fallback form "reason: detailedReason (comment)"; null parts appear as empty
                    // text in string.Format.
                    res = string.Format("{0}: {1} ({2})", refused.reason, refused.detailedReason, refused.comment);
                }
            }

            return res;
        }

        /// <summary>
        /// Auflösung des refused-Grunds als Code
        /// </summary>
        /// <param name="refused"></param>
        /// <param name="nSpracheId"></param>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        private static string GetInfoPersonRefusedReason(getInfoPersonResponseTypeRefused refused, CDbValueInt32 nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            string res = string.Empty;

            if (refused != null)
            {
                res = Repository.BoUPIQuery.GetUPIFehlermeldung(refused.reason, enumServiceMethods.GetInfoPerson.ToString(), nSpracheId, dbObjectFactory);
                if (string.IsNullOrWhiteSpace(res))
                {
                    // Fallback form "reason: detailedReason"; this refusal type is used here
                    // without any comment field.
                    res = string.Format("{0}: {1}", refused.reason, refused.detailedReason);
                }
            }

            return res;
        }

    }
}
