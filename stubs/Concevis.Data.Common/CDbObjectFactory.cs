// Stand-in for the maker's data library: only what the project calls.
using System.Data.Common;

namespace Concevis.Data.Common
{
    /// <summary>
    /// Makes connections through the ADO.NET provider registered under an invariant name.
    /// </summary>
    public class CDbObjectFactory
    {
        private readonly DbProviderFactory m_factory;
        private readonly string m_sConnectionString;

        public CDbObjectFactory(string sProviderInvariantName, string sConnectionString)
        {
            m_factory = DbProviderFactories.GetFactory(sProviderInvariantName);
            m_sConnectionString = sConnectionString;
        }

        public DbConnection CreateConnection()
        {
            DbConnection connection = m_factory.CreateConnection();
            connection.ConnectionString = m_sConnectionString;
            return connection;
        }
    }
}
