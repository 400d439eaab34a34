/*
 * Books destruction movements from finished processes against semen stock and then removes them
 * from the export tables. Each of the two methods handles one kind of stock: prepaid stock is
 * looked up by bull, outflow storage farm and charge number, free stock by bull and charge number.
 * For each non-null movement that is not yet sent and has a bull, the portions are subtracted from
 * the first matching stock record. Every non-null movement is deleted, whether it changed stock or
 * not.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using System.Collections.Generic;
using System.Linq;

namespace ZalnoRen.Helper
{
    class MovementHelperDestruction
    {
        private RepositoryBullStocksSqlite _bullStocks = new RepositoryBullStocksSqlite();
        private RepositoryExportTablesSqlite _exportTablesRepo = new RepositoryExportTablesSqlite();

        public MovementHelperDestruction()
        {

        }

        /// <summary>
        /// Die in den bereits abgeschlossenen Vorgängen erfassten Vernichtungsbewegungen für gekaufte Bullen verbuchen (Samenbestand korrigieren)
        /// </summary>
        public void CorrectBullStocksByDestructionMovementsForPrepaidBullStocks(List<MovementDestructionOfPrepaidBullStocks> listOfPrepaidBullStocks)
        {
            if (listOfPrepaidBullStocks.Count > 0)
            {
                foreach (MovementDestructionOfPrepaidBullStocks dest in listOfPrepaidBullStocks)
                {
                    if (dest != null)
                    {
                        if (!dest.IsSend)
                        {
                            if (dest.Bull != null)
                            {
                                // Only the first matching record is reduced; with no match the
                                // stock stays as it is.
                                BullStocks prepaid = _bullStocks.GetPrepaidBullStocksForCurrentBull(dest.Bull, dest.OutflowStorageFarm, dest.ChargeNumber).FirstOrDefault();
                                if (prepaid != null)
                                {
                                    // Example: an amount of 50 with 5 destroyed portions is stored
                                    // as 45.
                                    prepaid.Amount = prepaid.Amount-dest.Portions;
                                    _bullStocks.UpdateBullStock(prepaid);
                                }

                            }
                        }
                        // Runs for sent and unsent movements alike, so each movement is processed
                        // once.
                        _exportTablesRepo.DeleteMovement(dest.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Die in den bereits abgeschlossenen Vorgängen erfassten Vernichtungsbewegungen für freie BullSchlüssel verbuchen (Samenbestand korrigieren)
        /// </summary>
        public void CorrectBullStocksByDestructionMovementsForFreeBullStocks(List<MovementDestructionOfFreeBullStocks> listOfFreeBullStocks)
        {
            if (listOfFreeBullStocks.Count > 0)
            {
                foreach (MovementDestructionOfFreeBullStocks dest in listOfFreeBullStocks)
                {
                    if (dest != null)
                    {
                        if (!dest.IsSend)
                        {
                            if (dest.Bull != null)
                            {
                                // Free stock is matched without a storage farm.
                                BullStocks free = _bullStocks.GetFreeBullStocksForCurrentBull(dest.Bull, dest.ChargeNumber).FirstOrDefault();
                                if (free != null)
                                {
                                    free.Amount = free.Amount-dest.Portions;
                                    _bullStocks.UpdateBullStock(free);
                                }
                            }
                        }
                        _exportTablesRepo.DeleteMovement(dest.Id);
                    }
                }
            }
        }
    }
}
