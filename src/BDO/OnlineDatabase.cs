using Dapper;
using Npgsql;
using TelsaNo.DineIn.Properties;

namespace BDO.Repository
{
    /// <summary>
    /// Opens the online database (PostgreSQL) named by OnlineDBPath. Dapper maps its snake_case
    /// columns onto the contracts' members.
    /// </summary>
    internal static class OnlineDatabase
    {
        static OnlineDatabase()
        {
            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        internal static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(Settings.Default.OnlineDBPath);
            connection.Open();
            return connection;
        }
    }
}
