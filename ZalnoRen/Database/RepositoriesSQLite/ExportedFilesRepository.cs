/*
 * Stores, lists and removes file names in the ExportedFiles table, using the encrypted SQLite
 * connection and logger of a shared helper. Each method creates its own command on that
 * connection, runs a parameterized statement (once per list item for the batch delete) and
 * disposes the command. Exceptions are caught and logged instead of thrown. The bool methods turn
 * the row count into a success flag, and the list method returns whatever rows it read before any
 * error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    public class ExportedFilesRepository
    {

        private readonly SQLiteDbHelper _dbHelper;

        public ExportedFilesRepository()
        {
            // Every instance takes the static SQLiteDbHelper.DBHelper, so all of them share one
            // connection and logger.
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /// <summary>
        /// Delete file from ExportedFiles table with the same name.
        /// </summary>
        /// <param name="file">File Name.</param>
        public bool DeleteFileFromTable(string file)
        {

            // The value stays -1 only if the command throws. ExecuteNonQuery returns the number of
            // rows deleted, so 0 (no matching name) still counts as success.
            var result = -1;
            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "Delete FROM ExportedFiles WHERE fileName=@fileName;";
                    cmd.Parameters.Add("@fileName", DbType.String).Value = file;

                    result = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat("Cant delete file");
            }

            // Example: deleting a name that is not in the table gives 0, which returns true. An
            // exception leaves -1, which returns false.
            if (result >= 0) return true;
            return false;

        }



        /// <summary>
        /// Save FileName in SQLite database
        /// </summary>
        /// <param name="file">FileName</param>
        public bool SaveFileInDatabase(string file)
        {
            // The result is read the same way as in the delete: 1 after a normal insert, -1 only
            // when the command threw.
            int result = -1;
            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO ExportedFiles (fileName) VALUES (@fileName);";
                    cmd.Parameters.Add("@fileName", DbType.String).Value = file;

                    result = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat("cant save File:" + file + ", to ExportedFiles");
            }

            if (result >= 0) return true;
            return false;

        }


        /// <summary>
        /// Get All Files in ExportedFiles Table.
        /// </summary>
        public List<string> GetAllFilesFromExportedFiles()
        {
            List<string> files = new List<string>();

            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM ExportedFiles;";
                    using (SqliteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A database NULL comes back as DBNull, whose ToString is empty, so
                            // the length check skips NULL and empty names alike.
                            var fN = dr["fileName"] != null ? dr["fileName"].ToString() : "";
                            if (fN.Length > 0)
                                files.Add(fN);

                        }

                        dr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The list is created before the try, so rows read before an exception are still
                // returned.
                _dbHelper.Logger.ErrorFormat("cant get Files from ExportedFiles, ex:" + ex.ToString());
            }

            return files;
        }

        /// <summary>
        /// Delete all files in list.
        /// </summary>
        /// <param name="filesToExport">list of files</param>
        /// <returns>true if succes.</returns>
        internal bool DeleteFileFromTable(List<string> filesToExport)
        {
            bool result = true;
            var res = -1;
            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM ExportedFiles WHERE fileName=@fileName;";
                    // One parameter object is reused, and only its value changes for each name, so
                    // the statement runs once per list item.
                    cmd.Parameters.Add("@fileName", DbType.String);

                    foreach (var item in filesToExport)
                    {
                        cmd.Parameters["@fileName"].Value = item;

                        res = cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("Cant delete file.ex:" + ex.ToString());
            }

            // The variable holds only the last executed count. An empty list leaves -1 and returns
            // false. An exception partway through ends the loop, keeps the earlier deletions, and
            // returns true if an earlier statement completed.
            if (res < 0)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Clean ExportedFiles table.
        /// </summary>
        /// <returns>true if clean was a success.</returns>
        public bool CleanTable()
        {
            bool result = true;
            int res = -1;
            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM ExportedFiles;";

                    // Removes every row. An already empty table returns 0, which still reports
                    // success.
                    res = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("Cant delete file.ex:" + ex.ToString());
            }

            if (res < 0)
            {
                result = false;
            }
            return result;
        }
    }
}
