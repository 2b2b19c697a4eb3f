/*
 * Reads the database provider, connection string and language id from the program's appSettings.
 * It then runs the UPIQuery call that the first argument names and prints what comes back. "auth"
 * only checks the credentials. "info" and "search" also pass the language id and the database
 * factory, and print each person through Describe.
 */
using Concevis.Data.Common;
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using UPIQuery;

namespace Example
{
    /// <summary>
    /// A caller's part: Example.exe auth USER PASSWORD | info USER PASSWORD AHVN13 | search USER PASSWORD Name=Value ...
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            CDbObjectFactory dbObjectFactory = new CDbObjectFactory(ConfigurationManager.AppSettings["DbProvider"], ConfigurationManager.AppSettings["DbConnectionString"]);
            // SpracheId must hold an integer, because int.Parse throws on a missing or non-numeric
            // setting before any argument is looked at.
            CDbValueInt32 nSpracheId = new CDbValueInt32(int.Parse(ConfigurationManager.AppSettings["SpracheId"]));
            // An unknown first word matches no branch, so the program ends without output.
            if (args[0] == "auth")
            {
                Console.WriteLine("Authenticate: " + UPIQuery.UPIQuery.Authenticate(new NetworkCredential(args[1], args[2]), null));
            }
            else if (args[0] == "info")
            {
                UPIInfoPerson person = UPIQuery.UPIQuery.getInfoPerson(args[1], args[2], args[3], nSpracheId, dbObjectFactory, null, null);
                Console.WriteLine("Accepted: " + person.Accepted);
                Console.WriteLine(person.Accepted ? Describe(person) : "Refused: " + person.RefusedReason);
            }
            else if (args[0] == "search")
            {
                UPISearchPersonParams searchParams = new UPISearchPersonParams();
                // Every argument after the password is split at its first '=' only, so
                // "OfficialName=A=B" sets OfficialName to "A=B".
                foreach (string[] pair in args.Skip(3).Select(arg => arg.Split(new[] { '=' }, 2)))
                {
                    PropertyInfo property = typeof(UPISearchPersonParams).GetProperty(pair[0]);
                    // DateOfBirth is the one value that is parsed, as yyyy-MM-dd like
                    // "DateOfBirth=1970-05-01". Every other value is set as the raw string.
                    property.SetValue(searchParams, property.Name == "DateOfBirth" ? (object)DateTime.ParseExact(pair[1], "yyyy-MM-dd", CultureInfo.InvariantCulture) : pair[1]);
                }
                UPISearchPersonResult result = UPIQuery.UPIQuery.searchPerson(args[1], args[2], searchParams, nSpracheId, dbObjectFactory, null, null);
                Console.WriteLine("Result: " + result.SearchResult + (string.IsNullOrEmpty(result.RefusedReason) ? "" : ", refused: " + result.RefusedReason));
                result.PersonList.ForEach(person => Console.WriteLine(Describe(person)));
            }
        }

        private static string Describe(IUPIPerson person)
        {
            return string.Format("{0} {1} {2} ({3:yyyy-MM-dd})", person.latestAhvvn, person.ValuesStoredUnderAhvvn.officialName, person.ValuesStoredUnderAhvvn.firstNames, person.ValuesStoredUnderAhvvn.dateOfBirth.Item);
        }
    }
}
