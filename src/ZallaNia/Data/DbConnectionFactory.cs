/*
 * Builds connections to one SQLite file, each opened with write-ahead logging and with foreign key
 * enforcement switched on.
 */
using System.Data.SQLite;

namespace ZallaNia.Data
{
    public sealed class DbConnectionFactory
    {
        private readonly string _connectionString;

        public DbConnectionFactory(string databasePath)
        {
            _connectionString = $"Data Source={databasePath};Version=3;Journal Mode=WAL;";
        }

        public SQLiteConnection CreateOpenConnection()
        {
            var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            using var command = connection.CreateCommand();
            // SQLite keeps foreign keys off by default and the setting lasts for one connection
            // only, so it is issued on every new connection. The caller owns the returned
            // connection and must dispose it.
            command.CommandText = "PRAGMA foreign_keys = ON;";
            command.ExecuteNonQuery();

            return connection;
        }
    }
}
