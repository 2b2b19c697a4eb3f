using Concevis.Data.Common;
using System;
using System.Data.Common;
using System.IO;
using UPIQuery.UPIQueryService;
using Xunit;

namespace UPIQuery.Tests
{
    /// <summary>
    /// The refusal texts through UPIQuery's own calls, against an SQLite file made from the shipped schema.
    /// </summary>
    public class UPIQueryTests
    {
        private static readonly CDbValueInt32 Deutsch = new CDbValueInt32(1);
        private static readonly CDbObjectFactory Database = CreateDatabase();

        private static CDbObjectFactory CreateDatabase()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            CDbObjectFactory factory = new CDbObjectFactory("Mono.Data.Sqlite", "Data Source=" + Path.Combine(folder, "upi.db"));
            using (DbConnection connection = factory.CreateConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UPIFehlermeldung.sql"));
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO UPIFehlermeldung (Code, ServiceMethode, SpracheId, Meldung) VALUES (?, ?, ?, ?)";
                foreach (object[] row in new[]
                {
                    new object[] { 2, "GetInfoPerson", 1, "Person unbekannt" },
                    new object[] { 1, "SearchPerson", 1, "Name fehlt" },
                    new object[] { 3, "SearchPerson", 1, "nur bei der Suche" },
                    new object[] { 4, "GetInfoPerson", 2, "andere Sprache" },
                })
                {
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
            foreach (int reason in new[] { 1, 2 })
            {
                searchPersonResponseType reply = new searchPersonResponseType { Item = new searchPersonResponseTypeRefused { reason = reason, detailedReason = "detail", comment = "comment" } };
                UPISearchPersonResult result = UPIQuery.CreateUpiSearchPersonResult(reply, Deutsch, Database);
                Assert.Equal(UPISearchPersonResponseType.NOT_FOUND, result.SearchResult);
                Assert.Equal(reason == 1 ? "Name fehlt" : "2: detail (comment)", result.RefusedReason);
            }
        }
    }
}
