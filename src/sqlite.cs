/*
 * Runs parameterised SQL against a SQLite file, opening a connection per call and keeping the
 * latest one in a field so the returned reader stays usable until Dispose closes it. addfav uses
 * this to insert one favourites row into BUS.db beside the executable, then disposes the reader
 * and the connection.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;

namespace GBus
{
    class sqlite : IDisposable
    {
        private SQLiteConnection conn;

        /// <summary>
        /// The connection stays open until Dispose, so the caller can read the reader it returns.
        /// </summary>
        public SQLiteDataReader sqlcmd(string dbpath, string sql, params SQLiteParameter[] parameters)
        {
            // Mono에서는 "file:/<폴더>\BUS.db"로 넘어온다: 로컬 파일 경로로 바꾼다
            dbpath = dbpath.Replace("file:", "").Replace('\\', '/');

            conn = new SQLiteConnection("Data Source=" + dbpath);
            conn.Open();
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteReader();
        }

        public void addfav(string name, string id, string lid)
        {
            // CodeBase gives a file: URI, which sqlcmd turns into a plain path before opening.
            string dbpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\BUS.db";
            sqlcmd(dbpath, "insert into favourites (name, ID, LID) values (@name, @id, @lid)",
                new SQLiteParameter("@name", name), new SQLiteParameter("@id", id), new SQLiteParameter("@lid", lid)).Dispose();
            Dispose();
        }

        public void Dispose()
        {
            if (conn != null)
                conn.Dispose();
        }
    }
}
