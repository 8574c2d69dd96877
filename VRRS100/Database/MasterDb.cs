/*
 * Build step, not part of the service: writes the master databases the service copies at start
 * (setting_caltevex.db, index_caltevex.db) into a folder, one database per schema file, opened
 * with the password the service derives (Function.GetSHA256Password(Function.DbPasswordSeed)).
 * Usage: mono MasterDb.exe <folder> <schema.sql>...   (run by VRRS100.csproj after the build)
 */
using System.Data.SQLite;
using System.IO;
using VRRS100.Logic.Sys;

static class MasterDb
{
    static void Main(string[] args)
    {
        string password = new Function().GetSHA256Password(Function.DbPasswordSeed);
        for (int i = 1; i < args.Length; i++)
        {
            string db = Path.Combine(args[0], Path.GetFileNameWithoutExtension(args[i]) + ".db");
            File.Delete(db);
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db + ";Version=3;password=" + password))
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(args[i]);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
