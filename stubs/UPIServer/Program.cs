// Stand-in for the person-identification service: an HttpListener with Basic authentication that
// answers GET and the two SOAP operations, each answer computed from a register of persons read
// from a text file (one person a line: ahvvn|officialName|firstNames|originalName|sex|yyyy-MM-dd|town;country|nationality).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using UPIQuery.UPIQueryService;

namespace UPIServer
{
    public static class Program
    {
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// UPIServer.exe USER PASSWORD [PREFIX] [REGISTER]
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 2 ? args[2] : "http://localhost:8088/UPIQueryService/";
            string registerFile = args.Length > 3 ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "register.txt");
            Start(args[0], args[1], prefix, registerFile);
            Console.WriteLine("Listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the prefix and answers each request on a background thread.
        /// </summary>
        public static void Start(string user, string password, string prefix, string registerFile)
        {
            List<searchPersonResponseTypeAcceptedMaybeFoundCandidate> register = File.ReadAllLines(registerFile).Where(line => line.Length > 0).Select(ReadPerson).ToList();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Basic authentication is checked in Answer: Mono's listener, when it challenges a request itself, can leave a waiting GetContext blocked for good.
            string authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            new Thread(() => { while (true) Answer(listener.GetContext(), authorization, register); }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerContext context, string authorization, List<searchPersonResponseTypeAcceptedMaybeFoundCandidate> register)
        {
            HttpListenerResponse response = context.Response;
            if (context.Request.Headers["Authorization"] != authorization)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"UPIQueryService\"");
            }
            else if (context.Request.HttpMethod == "GET")
            {
                byte[] text = Encoding.UTF8.GetBytes("UPIQueryService stand-in");
                response.OutputStream.Write(text, 0, text.Length);
            }
            else
            {
                XmlDocument envelope = new XmlDocument();
                envelope.Load(context.Request.InputStream);
                XmlElement request = (XmlElement)envelope.GetElementsByTagName("Body", SoapNamespace)[0].FirstChild;
                object reply = request.LocalName == "getInfoPersonRequest"
                    ? (object)GetInfoPerson((getInfoPersonRequestType)Serializer(typeof(getInfoPersonRequestType), request.LocalName).Deserialize(new XmlNodeReader(request)), register)
                    : SearchPerson((searchPersonRequestType)Serializer(typeof(searchPersonRequestType), request.LocalName).Deserialize(new XmlNodeReader(request)), register);
                response.ContentType = "text/xml; charset=utf-8";
                using (XmlWriter writer = XmlWriter.Create(response.OutputStream))
                {
                    writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                    writer.WriteStartElement("soap", "Body", SoapNamespace);
                    Serializer(reply.GetType(), request.LocalName.Replace("Request", "Response")).Serialize(writer, reply);
                }
            }
            response.Close();
        }

        private static XmlSerializer Serializer(Type type, string element)
        {
            return new XmlSerializer(type, null, new Type[0], new XmlRootAttribute(element) { Namespace = UPIQueryService.Namespace }, UPIQueryService.Namespace);
        }

        private static getInfoPersonResponseType GetInfoPerson(getInfoPersonRequestType request, List<searchPersonResponseTypeAcceptedMaybeFoundCandidate> register)
        {
            getInfoPersonResponseType reply = new getInfoPersonResponseType { InputAhvvn = request.ahvvn, timestamp = DateTime.Now };
            searchPersonResponseTypeAcceptedMaybeFoundCandidate person = register.Find(p => p.ahvvn == request.ahvvn);
            if (person != null)
            {
                reply.Item = new getInfoPersonResponseTypeAccepted { latestAhvvn = person.ahvvn, valuesStoredUnderAhvvn = person.valuesStoredUnderAhvvn };
            }
            else
            {
                reply.Item = new getInfoPersonResponseTypeRefused { reason = 2, detailedReason = "AHVN13 " + request.ahvvn + " is not in the register" };
            }
            return reply;
        }

        private static searchPersonResponseType SearchPerson(searchPersonRequestType request, List<searchPersonResponseTypeAcceptedMaybeFoundCandidate> register)
        {
            if (string.IsNullOrEmpty(request.officialName))
            {
                return new searchPersonResponseType { Item = new searchPersonResponseTypeRefused { reason = 1, detailedReason = "officialName missing", comment = "a search needs the official name" } };
            }
            searchPersonResponseTypeAcceptedMaybeFoundCandidate[] found = register.Where(p => Matches(request, p.valuesStoredUnderAhvvn)).ToArray();
            searchPersonResponseTypeAccepted accepted = new searchPersonResponseTypeAccepted { Item = string.Empty };
            if (found.Length == 1)
            {
                accepted.Item = new searchPersonResponseTypeAcceptedFound { ahvvn = found[0].ahvvn, valuesStoredUnderAhvvn = found[0].valuesStoredUnderAhvvn };
            }
            else if (found.Length > 1)
            {
                accepted.Item = new searchPersonResponseTypeAcceptedMaybeFound { candidate = found };
            }
            return new searchPersonResponseType { Item = accepted };
        }

        private static bool Matches(valuesStoredUnderAhvvn_Type criteria, valuesStoredUnderAhvvn_Type person)
        {
            return Same(criteria.officialName, person.officialName) && Same(criteria.firstNames, person.firstNames) && Same(criteria.originalName, person.originalName)
                && (criteria.sex == null || criteria.sex == person.sex)
                && (criteria.dateOfBirth == null || criteria.dateOfBirth.Item.Equals(person.dateOfBirth.Item))
                && (criteria.placeOfBirth == null || criteria.placeOfBirth.Item.GetType() == person.placeOfBirth.Item.GetType() && Same(Place(criteria.placeOfBirth), Place(person.placeOfBirth)))
                && (criteria.nationality == null || Same(criteria.nationality.countryId, person.nationality.countryId));
        }

        private static bool Same(string criterion, string value)
        {
            return criterion == null || string.Equals(criterion, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A place of birth as "town;country", the form of the register.
        /// </summary>
        private static string Place(placeOfBirthType place)
        {
            placeOfBirthTypeSwissTown swissTown = place.Item as placeOfBirthTypeSwissTown;
            placeOfBirthTypeForeignCountry foreignCountry = place.Item as placeOfBirthTypeForeignCountry;
            return swissTown != null ? swissTown.Item + ";" + birthplaceTypeSwissTownCountry.CH : foreignCountry.foreignBirthTown + ";" + foreignCountry.country;
        }

        private static searchPersonResponseTypeAcceptedMaybeFoundCandidate ReadPerson(string line)
        {
            string[] field = line.Split('|');
            string[] place = field[6].Split(';');
            return new searchPersonResponseTypeAcceptedMaybeFoundCandidate
            {
                ahvvn = ulong.Parse(field[0]),
                valuesStoredUnderAhvvn = new valuesStoredUnderAhvvn_Type
                {
                    officialName = field[1],
                    firstNames = field[2],
                    originalName = field[3],
                    sex = field[4] == "1" ? sexType.Item1 : sexType.Item2,
                    dateOfBirth = new datePartiallyKnownType { Item = DateTime.ParseExact(field[5], "yyyy-MM-dd", CultureInfo.InvariantCulture), ItemElementName = ItemChoiceType.yearMonthDay },
                    placeOfBirth = new placeOfBirthType
                    {
                        Item = place[1] == birthplaceTypeSwissTownCountry.CH.ToString()
                            ? (object)new placeOfBirthTypeSwissTown { Item = place[0], ItemElementName = ItemChoiceType2.municipalityName }
                            : new placeOfBirthTypeForeignCountry { foreignBirthTown = place[0], country = place[1] },
                    },
                    nationality = new searchPersonRequestTypeNationality { countryId = field[7] },
                },
            };
        }
    }
}
