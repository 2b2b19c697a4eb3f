using Concevis.Data.Common;
using System;
using System.Data.Common;

namespace UPIQuery.Repository
{
    /// <summary>
    /// Fehlermeldungen des UPI-Service aus der Datenbank (Tabelle UPIFehlermeldung)
    /// </summary>
    public class BoUPIQuery
    {
        /// <summary>
        /// Text for a refusal code of a service method in a language; empty where the table has none.
        /// </summary>
        public static string GetUPIFehlermeldung(int reason, string serviceMethod, CDbValueInt32 nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            using (DbConnection connection = dbObjectFactory.CreateConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Meldung FROM UPIFehlermeldung WHERE Code = @code AND ServiceMethode = @method AND SpracheId = @sprache";
                AddParameter(command, "@code", reason);
                AddParameter(command, "@method", serviceMethod);
                AddParameter(command, "@sprache", nSpracheId.Value);
                connection.Open();
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
