using Concevis.Data.Common;
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using UPIQuery.UPIQueryService;
using Xunit;

namespace UPIQuery.Tests
{
    /// <summary>
    /// The jobs through UPIQuery's own calls, against the service's stand-in and an SQLite file made from the shipped schema.
    /// </summary>
    public class UPIQueryTests
    {
        /// <summary>
        /// Language id 1 is the SpracheId of the first three message rows, while the fourth row is
        /// in language 2.
        /// </summary>
        private static readonly CDbValueInt32 Deutsch = new CDbValueInt32(1);
        private static readonly CDbObjectFactory Database = CreateDatabase();

        static UPIQueryTests()
        {
            // Start reads the register and starts listening before it returns. If it throws, every
            // test of the class fails on type initialization.
            UPIServer.Program.Start("user", "password", ConfigurationManager.AppSettings["UPIQueryServiceUrl"], Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "register.txt"));
        }

        private static CDbObjectFactory CreateDatabase()
        {
            // Makes a new folder under the temp path for every run, so runs never share a database
            // file.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            CDbObjectFactory factory = new CDbObjectFactory("Mono.Data.Sqlite", "Data Source=" + Path.Combine(folder, "upi.db"));
            using (DbConnection connection = factory.CreateConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UPIFehlermeldung.sql"));
                command.ExecuteNonQuery();
                // The placeholders are positional, so each row's values are added in column order.
                command.CommandText = "INSERT INTO UPIFehlermeldung (Code, ServiceMethode, SpracheId, Meldung) VALUES (?, ?, ?, ?)";
                // The rows make each fallback testable: code 3 has text only for SearchPerson, and
                // code 4 only in language 2.
                foreach (object[] row in new[]
                {
                    new object[] { 2, "GetInfoPerson", 1, "Person unbekannt" },
                    new object[] { 1, "SearchPerson", 1, "Name fehlt" },
                    new object[] { 3, "SearchPerson", 1, "nur bei der Suche" },
                    new object[] { 4, "GetInfoPerson", 2, "andere Sprache" },
                })
                {
                    // The command is reused, so without clearing, each row would add four more
                    // parameters to the previous ones.
                    command.Parameters.Clear();
                    foreach (object value in row)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.Value = value;
                        command.Parameters.Add(parameter);
                    }
                    command.ExecuteNonQuery();
                }
            }
            return factory;
        }

        private static string InfoRefusedReason(int reason)
        {
            // With the detail fixed to "detail", a code without a matching row is expected back as
            // "3: detail" for code 3.
            getInfoPersonResponseType reply = new getInfoPersonResponseType { Item = new getInfoPersonResponseTypeRefused { reason = reason, detailedReason = "detail" } };
            return UPIQuery.CreateUpiInfoPerson(reply, Deutsch, Database).RefusedReason;
        }

        [Fact]
        public void InfoRefusal_TextByCodeMethodAndLanguage_ElseCodeAndDetail()
        {
            Assert.Equal("Person unbekannt", InfoRefusedReason(2));
            Assert.Equal("3: detail", InfoRefusedReason(3));
            Assert.Equal("4: detail", InfoRefusedReason(4));
        }

        [Fact]
        public void SearchRefusal_TextByCodeAndMethod_ElseCodeDetailAndComment()
        {
            // Code 1 has a SearchPerson row. Code 2 has only a GetInfoPerson row, so its expected
            // text adds the comment in parentheses. Both refusals are expected as NOT_FOUND.
            foreach (int reason in new[] { 1, 2 })
            {
                searchPersonResponseType reply = new searchPersonResponseType { Item = new searchPersonResponseTypeRefused { reason = reason, detailedReason = "detail", comment = "comment" } };
                UPISearchPersonResult result = UPIQuery.CreateUpiSearchPersonResult(reply, Deutsch, Database);
                Assert.Equal(UPISearchPersonResponseType.NOT_FOUND, result.SearchResult);
                Assert.Equal(reason == 1 ? "Name fehlt" : "2: detail (comment)", result.RefusedReason);
            }
        }

        [Fact]
        public void GetInfoPerson_AcceptsRegisteredNumber_RefusesOther_RejectsLetters()
        {
            UPIInfoPerson person = UPIQuery.getInfoPerson("user", "password", "756.1234.5678.97", Deutsch, Database, null, null);
            Assert.True(person.Accepted);
            Assert.Equal(7561234567897UL, person.latestAhvvn);
            Assert.Equal("Muster", person.ValuesStoredUnderAhvvn.officialName);
            Assert.Equal(new DateTime(1970, 5, 1), person.ValuesStoredUnderAhvvn.dateOfBirth.Item);

            person = UPIQuery.getInfoPerson("user", "password", "756.0000.0000.00", Deutsch, Database, null, null);
            Assert.False(person.Accepted);
            Assert.Equal(7560000000000UL, person.m_InputAHVN);
            Assert.Equal("Person unbekannt", person.RefusedReason);

            Assert.Throws<InvalidCastException>(() => UPIQuery.getInfoPerson("user", "password", "756.1234.5678.9A", Deutsch, Database, null, null));
        }

        [Theory]
        [InlineData("muster", null, null, null, UPISearchPersonResponseType.MORE_PERSONS, "7561234567897 7569876543210")]
        [InlineData("Muster", "ITEM2", null, null, UPISearchPersonResponseType.EXACT_ONE_PERSON, "7569876543210")]
        [InlineData("Muster", null, "Bern;CH", null, UPISearchPersonResponseType.EXACT_ONE_PERSON, "7561234567897")]
        [InlineData("Muster", null, null, "1972-03-15", UPISearchPersonResponseType.EXACT_ONE_PERSON, "7569876543210")]
        [InlineData("Dupont", null, "Paris;FR", null, UPISearchPersonResponseType.EXACT_ONE_PERSON, "7561111111116")]
        [InlineData("Dupont", null, "Paris;CH", null, UPISearchPersonResponseType.NOT_FOUND, "")]
        [InlineData(null, "unknown", "Bern", null, UPISearchPersonResponseType.NO_SEARCH_CRITERIUM, "")]
        public void SearchPerson_MapsCriteria(string officialName, string sex, string placeOfBirth, string dateOfBirth, UPISearchPersonResponseType expected, string ahvvns)
        {
            UPISearchPersonParams searchParams = new UPISearchPersonParams { OfficialName = officialName, Sex = sex, PlaceOfBirth = placeOfBirth };
            // Set apart because an attribute argument cannot be a DateTime.
            searchParams.DateOfBirth = dateOfBirth == null ? (DateTime?)null : DateTime.Parse(dateOfBirth);
            UPISearchPersonResult result = UPIQuery.searchPerson("user", "password", searchParams, Deutsch, Database, null, null);
            Assert.Equal(expected, result.SearchResult);
            Assert.Equal(ahvvns, string.Join(" ", result.PersonList.Select(person => person.latestAhvvn)));
        }

        [Fact]
        public void SearchPerson_WithoutOfficialName_IsRefusedWithItsText()
        {
            UPISearchPersonResult result = UPIQuery.searchPerson("user", "password", new UPISearchPersonParams { Firstnames = "Hans" }, Deutsch, Database, null, null);
            Assert.Equal(UPISearchPersonResponseType.NOT_FOUND, result.SearchResult);
            Assert.Equal("Name fehlt", result.RefusedReason);
        }

        [Fact]
        public void Authenticate_TrueWithRightCredentialsOnly()
        {
            // More calls than the two connections a host gets: each call must give its connection back.
            for (int call = 0; call < 3; call++)
                Assert.True(UPIQuery.Authenticate(new NetworkCredential("user", "password"), null));
            Assert.False(UPIQuery.Authenticate(new NetworkCredential("user", "wrong"), null));
        }
    }
}
