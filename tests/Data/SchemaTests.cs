/*
 * Checks the mappings against the schema and first rows of the test database. It covers the
 * administrator row a login looks up and how settings are replaced by name. Dispose closes the
 * session after each test.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NHibernate.Criterion;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.System;
using Xunit;

namespace Gemini.Tests.Data
{
    /// <summary>
    /// The embedded mappings of Solvalix.Gemini.Data over the schema and first rows of Create_Data.sql (gemini_test).
    /// </summary>
    public class SchemaTests : IDisposable
    {
        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        [Fact]
        public void Login_finds_the_administrator_by_any_case_with_the_MD5_of_the_first_password()
        {
            // Searched in upper case, so the test depends on the Username match ignoring case.
            var user = new RepositoryImpl<User, object>().FindOne(Restrictions.Eq("Username", "ADMIN"));

            // Password holds the raw MD5 digest bytes of the UTF-8 text and is compared as a byte
            // array.
            var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("admin"));
            Assert.Equal(hash, user.Password);
            Assert.True(user.Active && !user.Deleted && !user.Locked && user.OpenId == "");
            // A membership with a null project id is global rather than tied to one project.
            Assert.Contains(user.ProjectGroups, m => m.ProjectGroupId == 2 && m.ProjectId == null);
        }

        [Fact]
        public void Saving_a_setting_again_under_its_name_replaces_its_value()
        {
            var settings = new RepositoryImpl<ConfigurationItem, object>();
            string name = "Test" + Guid.NewGuid().ToString("N");

            settings.SaveOrUpdate(new ConfigurationItem { SettingId = name, SettingValue = "1" });
            // A new object with the same SettingId; Single below shows it replaced the row instead
            // of adding another.
            settings.SaveOrUpdate(new ConfigurationItem { SettingId = name, SettingValue = "2" });

            Assert.Equal("2", settings.FindAll().Single(s => s.SettingId == name).SettingValue);
        }
    }
}
