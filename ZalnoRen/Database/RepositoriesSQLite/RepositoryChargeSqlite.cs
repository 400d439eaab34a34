/*
 * Reads and replaces rows of the Charge table, each linking a charge number to a bull number, a
 * farm number and a container number, on the shared encrypted SQLite connection from
 * SQLiteDbHelper. Lookups filter either by bull plus an optional farm and user, or by id, and map
 * each row to a Charge by column position. Saving empties the table and refills it from a list in
 * one transaction. The query methods log only SqliteException and return whatever they have
 * collected.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    public class RepositoryChargeSqlite : IRepositoryCharge
    {
        private SQLiteDbHelper _dbHelper;

        RepositoryBullsSqlite _bullsRep = new RepositoryBullsSqlite();
        RepositoryFarmsSqlite _farmsRep = new RepositoryFarmsSqlite();
        RepositoryUsersSqlite _usersRep = new RepositoryUsersSqlite();

        public RepositoryChargeSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /// <summary>
        /// Reads by position in the table's column order: id, bullNumber, farmNumber,
        /// containerNumber, chargeNumber. The Charge constructor takes the charge number before
        /// container and farm, so column 4 is passed second and column 2 last. NULL text becomes an
        /// empty string and a NULL id becomes -1.
        /// </summary>
        private Charge TransformReaderToCharge(SqliteDataReader reader)
        {
            int id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            string bullNumber = reader.IsDBNull(1) ? "" : reader.GetString(1);
            string farmNumber = reader.IsDBNull(2) ? "" : reader.GetString(2);
            string containerNumber = reader.IsDBNull(3) ? "" : reader.GetString(3);
            string chargeNumber = reader.IsDBNull(4) ? "" : reader.GetString(4);

            return new Charge(id, bullNumber, chargeNumber, containerNumber, farmNumber);
        }

        public List<Charge> GetChargesWithFarmBullContainer(Bull bull, User user, Farm farm)
        {
            List<Charge> charges = new List<Charge>();
            try
            {
                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    string q1 = "SELECT * FROM Charge WHERE bullNumber=@bullNumber AND ";
                    string q2 = (farm != null ? "farmNumber=@farmNumber" : "farmNumber=''");
                    string q3 = (user != null ? "containerNumber=@containerNumber" : "containerNumber =''");
                    command.CommandText = q1 + q2 + " AND " + q3 + ";";
                    command.Parameters.Add("@bullNumber", System.Data.DbType.String).Value = bull.Number;
                    if(farm != null)
                    {
                        command.Parameters.Add("@farmNumber", System.Data.DbType.String).Value = farm.Number;
                    }
                    if (user != null)
                    {
                        command.Parameters.Add("@containerNumber", System.Data.DbType.String).Value = user.PersonalNumber;
                    }

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var charge = this.TransformReaderToCharge(reader);
                            if (charge != null)
                            {
                                charges.Add(charge);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryChargeSqlite::GetChargesWithFarmBullContainer(): " + ex.Message);
            }

            return charges;
        }

        /// <summary>
        /// Returns the last matching row, or null when no row has that id or a SqliteException was
        /// logged.
        /// </summary>
        public Charge GetChargeWithID (int chargeId)
        {
            Charge charge = null;
            try
            {
                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = @"SELECT * FROM Charge WHERE id=@id;";
                    command.Parameters.Add("@id", System.Data.DbType.Int32).Value = chargeId;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            charge = this.TransformReaderToCharge(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryChargeSqlite::GetChargeWithID(): " + ex.Message);
            }

            return charge;
        }

        /// <summary>
        /// Replaces the whole table with the list in one transaction. A row whose ExecuteNonQuery
        /// returns a negative value only clears isComplete; the loop continues and the transaction
        /// is still committed. An exception is logged and returns false, and the transaction is
        /// disposed without Commit, so the DELETE is not kept either.
        /// </summary>
        public bool SaveChargesIntoDB(List<Charge> listOfCharges)
        {
            bool isComplete = true;
            try {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Clears all existing charges before the inserts, so the saved list
                        // becomes the table's full contents.
                        command.CommandText = "DELETE FROM Charge;";
                        Convert.ToInt32(command.ExecuteScalar());
                    }
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO Charge (bullNumber, chargeNumber, containerNumber, farmNumber)  VALUES (@bullNumber, @chargeNumber, @containerNumber, @farmNumber);";
                        command.Parameters.Add("@bullNumber", System.Data.DbType.String);
                        command.Parameters.Add("@chargeNumber", System.Data.DbType.String);
                        command.Parameters.Add("@containerNumber", System.Data.DbType.String);
                        command.Parameters.Add("@farmNumber", System.Data.DbType.String);

                        foreach (Charge charge in listOfCharges)
                        {
                            command.Parameters["@bullNumber"].Value = charge.BullNumber;
                            command.Parameters["@chargeNumber"].Value = charge.ChargeNumber;
                            command.Parameters["@containerNumber"].Value = charge.ContainerNumber;
                            command.Parameters["@farmNumber"].Value = charge.FarmNumber;
                            if(command.ExecuteNonQuery() < 0)
                            {
                                isComplete = false;
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryAnimalSqlite::SaveChargesIntoDB(): " + ex.Message);
                isComplete = false;
            }

            return isComplete;
        }
    }
}
