/*
 * Tests the generic repository against a small entity of this test assembly, whose table the
 * constructor creates if it is absent. The unique name column makes the duplicate-key test
 * possible. Each test uses GUID names, so rows left by earlier runs don't clash. The tests cover
 * reads returning detached copies, SaveOrUpdate while the session already holds the row, deleting
 * the same id twice, and duplicate keys raising DuplicateKeyException.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Exceptions;
using Solvalix.Foundation.Data;
using Xunit;

namespace Gemini.Tests.Data
{
    public class RepositoryItem : BaseEntity
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The base repository on gemini_test, through a small entity of this assembly (RepositoryItem.hbm.xml).
    /// </summary>
    public class RepositoryTests : IDisposable
    {
        private readonly RepositoryImpl<RepositoryItem, object> _repository = new RepositoryImpl<RepositoryItem, object>();

        public RepositoryTests()
        {
            // Runs as each test is built, and IF NOT EXISTS makes it do nothing after the first
            // time. Besides name, the columns back base entity fields such as Active and Created.
            new SessionManager().GetSession().CreateSQLQuery(
                "CREATE TABLE IF NOT EXISTS test_repository_items (id serial PRIMARY KEY, name varchar(100) NOT NULL UNIQUE, " +
                "active smallint NOT NULL, created timestamp NOT NULL, revised timestamp NOT NULL)").ExecuteUpdate();
        }

        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        private static string NewName()
        {
            return Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void Save_inserts_and_Get_returns_a_detached_copy()
        {
            var item = _repository.Save(new RepositoryItem { Name = NewName(), Active = false });

            var loaded = _repository.Get(item.Id);

            Assert.True(item.Id > 0);
            // Get hands back a different object that the current session does not track.
            Assert.NotSame(item, loaded);
            Assert.False(new SessionManager().GetSession().Contains(loaded));
            Assert.Equal(item.Name, loaded.Name);
            Assert.False(loaded.Active);
            // Created was never set here, so a non-default value shows it was filled in on save.
            Assert.NotEqual(default(DateTime), loaded.Created);
        }

        [Fact]
        public void SaveOrUpdate_stores_a_detached_copy_while_the_session_holds_the_row()
        {
            var item = _repository.Save(new RepositoryItem { Name = NewName() });
            // Loads the row into the session first, so the copy below shares its id with an object
            // the session already holds.
            new SessionManager().GetSession().Get<RepositoryItem>(item.Id);

            var copy = new RepositoryItem { Id = item.Id, Name = NewName(), Active = false, Created = item.Created };
            _repository.SaveOrUpdate(copy);

            var loaded = _repository.Get(item.Id);
            Assert.Equal(copy.Name, loaded.Name);
            Assert.False(loaded.Active);
        }

        [Fact]
        public void Delete_by_id_removes_the_row_and_an_unknown_id_does_nothing()
        {
            var item = _repository.Save(new RepositoryItem { Name = NewName() });

            _repository.Delete(item.Id);
            // The second delete finds nothing and must not throw.
            _repository.Delete(item.Id);

            Assert.Null(_repository.Get(item.Id));
        }

        [Fact]
        public void Save_of_a_duplicate_key_throws_DuplicateKeyException()
        {
            var name = NewName();
            _repository.Save(new RepositoryItem { Name = name });

            Assert.Throws<DuplicateKeyException>(() => _repository.Save(new RepositoryItem { Name = name }));
        }
    }
}
