/*
 * Creates a user account through stored procedures and then adds that user to a fixed group,
 * reporting success as a bool. The constructor passes the connection string from IONBusinessConfig
 * to ConfigureSQL, which both helpers then use. AddUserAccount makes a new GUID user id, inserts
 * the user with CreateUserAccount, and calls AddUserToGroup only if the insert succeeded. Each
 * helper counts a null or empty string from ExecuteScalar as success.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Installer.InstallTools;

namespace Installer.Extension
{
    public class IONSecurityExtensions
    {
        /// <summary>
        /// Group id that AddUserAccount adds every new account to.
        /// </summary>
        private const string c_GlobalGroupId = "GLOBALGROUP";
        private readonly IONBusinessConfig m_IonBusiness;
        private readonly ConfigureSQL      m_ConfigureSql;

        /// <summary>
        /// The connection string is set once here, before any ExecuteScalar call in the helpers can
        /// run.
        /// </summary>
        public IONSecurityExtensions()
        {
            m_IonBusiness = new IONBusinessConfig();
            m_ConfigureSql = new ConfigureSQL();

            string connectionString = m_IonBusiness.GetProductInfoConnectionString();
            m_ConfigureSql.SetConnectionString(connectionString);
        }

        public bool AddUserAccount( string userName, string firstName, string lastName , string password , int roleId )
        {
            bool result = false;

            // A fresh GUID per call, so two calls with the same userName still get distinct ids;
            // the same id goes to both procedures so the group row points at the inserted user.
            string userId = Guid.NewGuid().ToString();

            result = CreateUserAccount(userId,userName,firstName,lastName,password,roleId);

            // When the insert fails the group step is skipped, so false can come from either step
            // with no way to tell which.
            if( result )
            {
                result = AddUserToGroup(userId,c_GlobalGroupId);
            }

            return result;
        }

        private bool CreateUserAccount( string userId, string userName, string firstName, string lastName, string password, int roleId )
        {
            bool result = false;

            // Only the value returned by GetEncryptedPassword goes into the parameters, not the
            // password as passed in.
            string encodedPassword = m_IonBusiness.GetEncryptedPassword(password);

            using( SqlCommand command = new SqlCommand() )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "spUsers_InsertUpdateUser";

                command.Parameters.Add(new SqlParameter("@UserID", userId));
                command.Parameters.Add(new SqlParameter("@UserName", userName));
                command.Parameters.Add(new SqlParameter("@Password", encodedPassword));
                command.Parameters.Add(new SqlParameter("@FirstName", firstName));
                command.Parameters.Add(new SqlParameter("@LastName", lastName));
                command.Parameters.Add(new SqlParameter("@RoleID", roleId));
                command.Parameters.Add(new SqlParameter("@Added", DateTime.Now));
                command.Parameters.Add(new SqlParameter("@ForceReset", false));
                // Unused columns are sent as DBNull.Value so the procedure gets SQL NULL for each
                // of them.
                command.Parameters.Add(new SqlParameter("@EmailBusiness", DBNull.Value));
                command.Parameters.Add(new SqlParameter("@EmailMobile", DBNull.Value));
                command.Parameters.Add(new SqlParameter("@CompanyID", DBNull.Value));
                command.Parameters.Add(new SqlParameter("@UserGroupID", DBNull.Value));
                command.Parameters.Add(new SqlParameter("@Organization", DBNull.Value));
                command.Parameters.Add(new SqlParameter("@PasswordChangeTime", DBNull.Value));
                command.Parameters.Add(new SqlParameter("@LoginAttempts", DBNull.Value));
                command.Parameters.Add(new SqlParameter("@LastLoginTime", DBNull.Value));

                // The returned string is read as an error message: null or empty means success,
                // any text means failure.
                string errorMessage = m_ConfigureSql.ExecuteScalar(command, "ION_Network");

                result = string.IsNullOrEmpty(errorMessage);
            }

            return result;

        }

        private bool AddUserToGroup( string userId, string groupId )
        {
            bool result = false;

            using( SqlCommand command = new SqlCommand() )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "spUsers_AddUserToGroup";

                command.Parameters.Add(new SqlParameter("@aUserID", userId));
                command.Parameters.Add(new SqlParameter("@aGroupID", groupId));

                string errorMessage = m_ConfigureSql.ExecuteScalar(command, "ION_Network");

                result = string.IsNullOrEmpty(errorMessage);
            }

            return result;
        }
    }
}
