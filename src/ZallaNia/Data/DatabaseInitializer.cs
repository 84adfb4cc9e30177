/*
 * Prepares the SQLite database at startup: it creates the folder and file if they are missing,
 * runs every schema statement, seeds first-run data, and returns the connection factory that the
 * repositories use.
 */
using System.Data.SQLite;
using System.IO;

namespace ZallaNia.Data
{
    public sealed class DatabaseInitializer
    {
        private readonly string _databasePath;
        private readonly DbConnectionFactory _connectionFactory;

        public DatabaseInitializer(string databasePath)
        {
            _databasePath = databasePath;
            _connectionFactory = new DbConnectionFactory(databasePath);
        }

        /// <summary>
        /// Can run on every start, because the schema statements use IF NOT EXISTS or INSERT OR
        /// IGNORE and the seeder skips once categories exist. Schema must run before seeding
        /// because the seeder queries Category.
        /// </summary>
        public DbConnectionFactory Initialize()
        {
            if (!File.Exists(_databasePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_databasePath)!);
                SQLiteConnection.CreateFile(_databasePath);
            }

            using var connection = _connectionFactory.CreateOpenConnection();

            foreach (var statement in DatabaseSchema.Statements)
            {
                using var command = connection.CreateCommand();
                command.CommandText = statement;
                command.ExecuteNonQuery();
            }

            DatabaseSeeder.Seed(connection);
            return _connectionFactory;
        }
    }
}
