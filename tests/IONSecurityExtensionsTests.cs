/*
 * Tests the installer's account step and its helpers with xUnit: adding new and repeated user
 * names, the hashed password text, and SQL errors coming back as text rather than thrown. Each
 * account test builds its own extensions object and takes names from NewUserName.
 */
using System;
using System.Data.SqlClient;
using Installer.Extension;
using Installer.InstallTools;
using Xunit;

namespace Installer.Tests
{
    public class IONSecurityExtensionsTests
    {
        // The stand-in keeps its rows for the whole run, so every name must be new to it.
        private static string NewUserName()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            return "user" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void AddUserAccountCreatesEachNewUserAndAddsItToTheGroup()
        {
            IONSecurityExtensions extensions = new IONSecurityExtensions();

            Assert.True(extensions.AddUserAccount(NewUserName(), "John", "Doe", "secret", 1));
            Assert.True(extensions.AddUserAccount(NewUserName(), "Jane", "Roe", "secret", 2));
        }

        [Fact]
        public void AddUserAccountFailsForATakenUserName()
        {
            IONSecurityExtensions extensions = new IONSecurityExtensions();
            string userName = NewUserName();

            Assert.True(extensions.AddUserAccount(userName, "John", "Doe", "secret", 1));
            // Every field but the name differs, so the false result comes from the repeated name
            // alone.
            Assert.False(extensions.AddUserAccount(userName, "Jane", "Roe", "other", 2));
        }

        [Fact]
        public void GetEncryptedPasswordGivesTheSha256OfThePasswordNotItsText()
        {
            // A fixed expected Base64 value, so changing the text encoding or the hash breaks this
            // test.
            Assert.Equal("K7rIL0yjg+FK4fKpouKWlk8m3f9xPm91vo/av/Xudys=", new IONBusinessConfig().GetEncryptedPassword("secret"));
        }

        [Fact]
        public void ExecuteScalarReturnsTheErrorTextWhenNoServerListens()
        {
            ConfigureSQL configureSql = new ConfigureSQL();
            // Port 1 on loopback with a two-second timeout keeps the failing connect short.
            configureSql.SetConnectionString("Data Source=127.0.0.1,1;Connect Timeout=2");

            using( SqlCommand command = new SqlCommand("spUsers_AddUserToGroup") )
            {
                // The SqlException is caught inside ExecuteScalar, so the test sees its message.
                Assert.False(string.IsNullOrEmpty(configureSql.ExecuteScalar(command, "ION_Network")));
            }
        }
    }
}
