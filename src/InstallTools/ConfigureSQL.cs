using System.Data.SqlClient;

namespace Installer.InstallTools
{
    public class ConfigureSQL
    {
        private string m_ConnectionString;

        public void SetConnectionString( string connectionString )
        {
            m_ConnectionString = connectionString;
        }

        /// <summary>
        /// Runs the command in the named database and returns its scalar as text, null when it
        /// returns no row. Callers treat any text as an error message, so a SqlException comes
        /// back as its message rather than thrown.
        /// </summary>
        public string ExecuteScalar( SqlCommand command, string databaseName )
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(m_ConnectionString);
            builder.InitialCatalog = databaseName;

            try
            {
                using( SqlConnection connection = new SqlConnection(builder.ConnectionString) )
                {
                    connection.Open();
                    command.Connection = connection;
                    return command.ExecuteScalar()?.ToString();
                }
            }
            catch( SqlException exception )
            {
                return exception.Message;
            }
        }
    }
}
