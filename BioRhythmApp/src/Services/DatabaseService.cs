/*
 * Stores groups, and the persons in them, in a local SQLite file under the user's local
 * application-data folder. Every public method opens its own connection through Open. It runs
 * parameterized SQL built by Command or Execute and disposes the connection before returning, so
 * nothing is kept between calls. InitializeDatabase has to run first, because every other method
 * queries the Groups and Persons tables it creates. Birth dates are stored as text in DateFormat
 * and parsed back when persons are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BioRhythmApp.Models;
using Microsoft.Data.Sqlite;

namespace BioRhythmApp.Services
{
    /// <summary>
    /// Группы и персоны в локальной базе SQLite (biorhythm.db рядом с biorhythm-settings.json).
    /// Путь вычисляется при каждом вызове, значения всегда передаются параметрами.
    /// </summary>
    public static class DatabaseService
    {
        /// <summary>
        /// Fixed-width invariant text such as 1990-03-15T08:30:00, so stored dates sort as strings
        /// in time order. Fractional seconds and DateTime.Kind are not kept.
        /// </summary>
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        // DoNotVerify: without it a missing folder yields "" and the file would land in the
        // working directory; Open() creates the folder instead.
        private static string DatabasePath
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "biorhythm.db");

        /// <summary>
        /// Returns an already opened connection that the caller owns and must dispose. Creating the
        /// folder first lets this work when the folder does not exist yet.
        /// </summary>
        private static SqliteConnection Open()
        {
            var path = DatabasePath;
            var dir = Path.GetDirectoryName(path);
            // SQLite creates the file but not a missing folder.
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            // The builder quotes the path, so a folder name containing characters such as ';' or
            // '=' cannot break the connection string.
            var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
            conn.Open();
            return conn;
        }

        private static int Execute(SqliteConnection conn, string sql, params (string Name, object? Value)[] args)
        {
            using var cmd = Command(conn, sql, args);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns a command that the caller must dispose. Null values are bound as DBNull.Value,
        /// that is SQL NULL, so a null Name fails the NOT NULL constraint.
        /// </summary>
        private static SqliteCommand Command(SqliteConnection conn, string sql, params (string Name, object? Value)[] args)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return cmd;
        }

        // Создаёт таблицы, если их ещё нет
        public static void InitializeDatabase()
        {
            using var conn = Open();
            // Every statement uses IF NOT EXISTS, so calling this again on an existing database
            // changes nothing.
            Execute(conn, @"CREATE TABLE IF NOT EXISTS Groups (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL,
                    SortOrder INTEGER NOT NULL DEFAULT 0);
                CREATE TABLE IF NOT EXISTS Persons (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL,
                    BirthDate TEXT NOT NULL,
                    Gender TEXT NOT NULL DEFAULT '',
                    GroupId INTEGER NOT NULL REFERENCES Groups(Id) ON DELETE CASCADE);
                CREATE INDEX IF NOT EXISTS IX_Persons_GroupId ON Persons(GroupId);");
        }

        // ===================== ГРУППЫ =====================

        public static List<Group> GetAllGroups()
        {
            using var conn = Open();
            // SortOrder defaults to 0, so rows sharing a value fall back to insertion order by Id.
            using var cmd = Command(conn, "SELECT Id, Name, SortOrder FROM Groups ORDER BY SortOrder, Id");
            using var r = cmd.ExecuteReader();
            var list = new List<Group>();
            while (r.Read())
                list.Add(new Group { Id = r.GetInt32(0), Name = r.GetString(1), SortOrder = r.GetInt32(2) });
            return list;
        }

        /// <summary>Новая группа встаёт в конец списка (SortOrder = максимум + 1). Возвращает её Id.</summary>
        public static int AddGroup(string name)
        {
            using var conn = Open();
            // On an empty table MAX gives NULL, COALESCE turns it into 0, and the first group gets
            // SortOrder 1. With groups at 1, 2 and 5, the new one gets 6. last_insert_rowid runs
            // on the same connection, so it returns this insert's Id.
            using var cmd = Command(conn,
                "INSERT INTO Groups (Name, SortOrder) SELECT $name, COALESCE(MAX(SortOrder), 0) + 1 FROM Groups; SELECT last_insert_rowid();",
                ("$name", name));
            // The rowid arrives as a 64-bit integer, and Convert.ToInt32 throws if it exceeds the
            // int range.
            return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
        }

        public static void UpdateGroupName(int id, string name)
        {
            using var conn = Open();
            // An unknown id matches no row and is ignored without error, as in the other updates
            // and deletes.
            Execute(conn, "UPDATE Groups SET Name = $name WHERE Id = $id", ("$name", name), ("$id", id));
        }

        /// <summary>Удаляет группу вместе с её персонами в одной транзакции.</summary>
        public static void DeleteGroup(int id)
        {
            using var conn = Open();
            using var tx = conn.BeginTransaction();
            // Persons are deleted explicitly and first, so they are removed without depending on
            // the schema's cascade.
            Execute(conn, "DELETE FROM Persons WHERE GroupId = $id", ("$id", id));
            Execute(conn, "DELETE FROM Groups WHERE Id = $id", ("$id", id));
            tx.Commit();
        }

        /// <summary>Меняет местами порядок двух групп: A получает sortB, B получает sortA.</summary>
        public static void SwapGroupSortOrder(int idA, int sortA, int idB, int sortB)
        {
            using var conn = Open();
            using var tx = conn.BeginTransaction();
            // Callers pass the sort values they currently hold. With A (Id 5, sort 2) and B (Id 7,
            // sort 3), A ends at 3 and B at 2. Both updates commit together.
            Execute(conn, "UPDATE Groups SET SortOrder = $sort WHERE Id = $id", ("$sort", sortB), ("$id", idA));
            Execute(conn, "UPDATE Groups SET SortOrder = $sort WHERE Id = $id", ("$sort", sortA), ("$id", idB));
            tx.Commit();
        }

        // ===================== ПЕРСОНЫ =====================

        public static List<Person> GetPersonsByGroup(int groupId)
        {
            using var conn = Open();
            // Names are ordered as SQLite compares text, and Id breaks ties between equal names.
            using var cmd = Command(conn,
                "SELECT Id, Name, BirthDate, Gender, GroupId FROM Persons WHERE GroupId = $gid ORDER BY Name, Id",
                ("$gid", groupId));
            using var r = cmd.ExecuteReader();
            var list = new List<Person>();
            while (r.Read())
            {
                // An unreadable date loads as DateTime.MinValue, which callers treat as "no date".
                DateTime.TryParse(r.GetString(2), CultureInfo.InvariantCulture, DateTimeStyles.None, out var birth);
                list.Add(new Person
                {
                    Id = r.GetInt32(0),
                    Name = r.GetString(1),
                    BirthDate = birth,
                    Gender = r.GetString(3),
                    GroupId = r.GetInt32(4)
                });
            }
            return list;
        }

        /// <summary>Добавляет персону, записывает новый Id в person.Id и возвращает его.</summary>
        public static int AddPerson(Person person)
        {
            using var conn = Open();
            // A null Gender is stored as an empty string because the column is NOT NULL. The new
            // Id is also written back into person.
            using var cmd = Command(conn,
                "INSERT INTO Persons (Name, BirthDate, Gender, GroupId) VALUES ($name, $birth, $gender, $gid); SELECT last_insert_rowid();",
                ("$name", person.Name), ("$birth", person.BirthDate.ToString(DateFormat, CultureInfo.InvariantCulture)),
                ("$gender", person.Gender ?? ""), ("$gid", person.GroupId));
            person.Id = Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
            return person.Id;
        }

        /// <summary>Сохраняет все поля персоны, включая GroupId, так что это же и перенос в другую группу.</summary>
        public static void UpdatePerson(Person person)
        {
            using var conn = Open();
            // Rows are matched by person.Id. A person never added still has Id 0, which matches no
            // row because AUTOINCREMENT ids start at 1, so nothing is saved.
            Execute(conn,
                "UPDATE Persons SET Name = $name, BirthDate = $birth, Gender = $gender, GroupId = $gid WHERE Id = $id",
                ("$name", person.Name), ("$birth", person.BirthDate.ToString(DateFormat, CultureInfo.InvariantCulture)),
                ("$gender", person.Gender ?? ""), ("$gid", person.GroupId), ("$id", person.Id));
        }

        public static void DeletePerson(int id)
        {
            using var conn = Open();
            Execute(conn, "DELETE FROM Persons WHERE Id = $id", ("$id", id));
        }
    }
}
