// Stand-in for the agent's data store library: a unit of work over NHibernate with FluentNHibernate
// mappings, on SQLite through Microsoft.Data.Sqlite. A session per transaction, one thread at a time.
using System.Linq.Expressions;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;

namespace Torritix.SupportAssist.Client.DataStore
{
    /// <summary>
    /// Reads and writes entities of one type.
    /// </summary>
    public interface IRepository<TEntity>
    {
        /// <summary>Reads all entities.</summary>
        IList<TEntity> Read();

        /// <summary>Reads the entities that match.</summary>
        IList<TEntity> Filter(Expression<Func<TEntity, bool>> predicate);

        /// <summary>Adds an entity.</summary>
        void Create(TEntity entity);

        /// <summary>Deletes an entity.</summary>
        void Delete(TEntity entity);
    }

    /// <summary>
    /// A unit of work over the store of <typeparamref name="T"/>'s assembly.
    /// </summary>
    public interface IUnitOfWork<T>
    {
        /// <summary>Opens a transaction; one that fails to open leaves nothing open.</summary>
        void BeginTransaction();

        /// <summary>Commits the open transaction.</summary>
        bool CommitTransaction();

        /// <summary>Rolls back the open transaction; does nothing when none is open.</summary>
        void RollbackTransaction();

        /// <summary>Gets the repository of an entity type in the open transaction.</summary>
        IRepository<TEntity> Repository<TEntity>();
    }

    /// <summary>
    /// A unit of work over a SQLite file, with the mappings of <typeparamref name="T"/>'s assembly.
    /// </summary>
    public class UnitOfWork<T> : IUnitOfWork<T>
    {
        private readonly ISessionFactory _sessionFactory;
        private readonly object _lock = new();
        private ISession _session;
        private ITransaction _transaction;

        /// <summary>
        /// Opens the store, making its schema when the file is new.
        /// </summary>
        /// <param name="dbFile">SQLite file.</param>
        public UnitOfWork(string dbFile)
        {
            bool isNew = !File.Exists(dbFile);
            var configuration = Fluently.Configure()
                .Database(SQLiteConfiguration.Standard.Driver<SqliteDriver>().ConnectionString($"Data Source={dbFile}"))
                .Mappings(m => m.FluentMappings.AddFromAssembly(typeof(T).Assembly))
                .ExposeConfiguration(c => c.SetProperty(NHibernate.Cfg.Environment.Hbm2ddlKeyWords, "none"))
                .BuildConfiguration();
            if (isNew)
            {
                new SchemaExport(configuration).Create(false, true);
            }

            _sessionFactory = configuration.BuildSessionFactory();
        }

        /// <inheritdoc/>
        public void BeginTransaction()
        {
            Monitor.Enter(_lock);
            try
            {
                _session = _sessionFactory.OpenSession();
                _transaction = _session.BeginTransaction();
            }
            catch
            {
                // A transaction that could not begin leaves nothing open.
                _session?.Dispose();
                _session = null;
                Monitor.Exit(_lock);
                throw;
            }
        }

        /// <inheritdoc/>
        public bool CommitTransaction()
        {
            try
            {
                _transaction.Commit();
                return true;
            }
            finally
            {
                Close();
            }
        }

        /// <inheritdoc/>
        public void RollbackTransaction()
        {
            if (_transaction != null && Monitor.IsEntered(_lock))
            {
                _transaction.Rollback();
                Close();
            }
        }

        /// <inheritdoc/>
        public IRepository<TEntity> Repository<TEntity>() => new SessionRepository<TEntity>(_session);

        private void Close()
        {
            _transaction.Dispose();
            _session.Dispose();
            _transaction = null;
            _session = null;
            Monitor.Exit(_lock);
        }

        private sealed class SessionRepository<TEntity>(ISession session) : IRepository<TEntity>
        {
            public IList<TEntity> Read() => session.Query<TEntity>().ToList();

            public IList<TEntity> Filter(Expression<Func<TEntity, bool>> predicate) => session.Query<TEntity>().Where(predicate).ToList();

            public void Create(TEntity entity) => session.Save(entity);

            public void Delete(TEntity entity) => session.Delete(entity);
        }

        private sealed class SqliteDriver : ReflectionBasedDriver
        {
            public SqliteDriver()
                : base("Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite.SqliteConnection", "Microsoft.Data.Sqlite.SqliteCommand")
            {
            }

            public override bool UseNamedPrefixInSql => true;

            public override bool UseNamedPrefixInParameter => true;

            public override string NamedPrefix => "@";

            public override bool SupportsMultipleOpenReaders => false;
        }
    }
}
