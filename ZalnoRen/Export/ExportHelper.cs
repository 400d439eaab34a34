/*
 * Writes one export run of CSV files from the SQLite repositories into the view helper's export
 * directory and records a protocol of the run. CreateCsvData drives everything, and
 * PrepareFileName must run first, since it fixes the timestamp and the shared file-name prefix
 * that every file method and the protocol reuse. A resend run rebuilds only the .dl2, .be2 and
 * .lg2 files from export tables filled for DateTimeMin to DateTimeMax. A normal run writes .bs2,
 * .dl2, .in2, .lk2, .lb2, .be2 and .lg2 in that order. Either run stops at the first failing step,
 * otherwise it saves an ExportProtocol and appends it to the technician's .pl2 file.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using log4net;


namespace ZalnoRen.Export
{
    /// <summary>
    /// The prefix and timestamp set by PrepareFileName are read by every file method of the
    /// instance, so all files of one run share them.
    /// </summary>
    internal class ExportHelper
	{
	
		private readonly Encoding _encoding = Encoding.GetEncoding("ISO-8859-1");
		/// <summary>
		/// Set once in the constructor from the view helper; every export file, including the
		/// copied .pl2 and log.pr2 files, is written here.
		/// </summary>
		private readonly string _exportFilesPath = "";
		private readonly ILog _logger = LogManager.GetLogger("ExportHelper");
        private readonly IViewHelper _viewHelper = null;
        /// <summary>
        /// Prefix of the form personalNumber_employeeNumber_yyyyMMdd_HHmm; empty means
        /// PrepareFileName found no regular technician and no file may be written.
        /// </summary>
        private string startFileWithName = "";
		
		private SettingsHelper _settingsHelper = new SettingsHelper();

		private RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
		private RepositoryBullStoragesSqlite _bullStorageRep = new RepositoryBullStoragesSqlite();
		private RepositoryFarmStoragesSqlite _farmsStorageRep = new RepositoryFarmStoragesSqlite();
		private RepositoryProcessSqlite _processRep = new RepositoryProcessSqlite();
		private RepositoryInventorySqlite _inventoryRep = new RepositoryInventorySqlite();
		private RepositoryMovementsSqlite _movementsRepo = new RepositoryMovementsSqlite();
		private RepositoryDataEntryLogSqlite _dataEntryLogRepo = new RepositoryDataEntryLogSqlite();
		private RepositoryInseminationsSqlite _inseminationsRepo = new RepositoryInseminationsSqlite();
		private RepositoryServicesSqlite _servicesRepo = new RepositoryServicesSqlite();
		private RepositoryExportTablesSqlite _exportTablesRepo = new RepositoryExportTablesSqlite();

		/// <summary>
		/// Bounds of the resend span; both default to construction time, so a resend run needs the
		/// caller to set them before CreateCsvData.
		/// </summary>
		public DateTime DateTimeMin { get; set; } = DateTime.Now;
		/// <summary>
		/// Overwritten by PrepareFileName; the same value goes into the ExportProtocol, so file
		/// names and protocol entry carry one timestamp.
		/// </summary>
		private DateTime _timeStampForExport { get; set; } = DateTime.Now;
		public DateTime DateTimeMax { get; set; } = DateTime.Now;

		/// <summary>
		/// _sendAndReceive makes a normal run first copy unsent data into the export tables;
		/// _resendData selects the resend branch of CreateCsvData.
		/// </summary>
		private bool _sendAndReceive;
		private bool _resendData;


		/// <summary>
		/// The view helper must be non-null, since its DirectoryExport is read at once.
		/// </summary>
		public ExportHelper(IViewHelper viewHelper,bool isAutomaticDatatransfer,bool resend = false)
		{
		    _resendData = resend;
		    _sendAndReceive = isAutomaticDatatransfer;
		    _viewHelper = viewHelper;
            _exportFilesPath = _viewHelper.DirectoryExport;
		}

		/// <summary>
		/// Returns true only when every step of the chosen branch succeeded. exportProtocol is set
		/// to null on entry and receives the saved protocol just before the .pl2 file is written,
		/// so a caller can hold a protocol even when that last step returns false. Any exception
		/// thrown by a step is logged and turns into false.
		/// </summary>
		public bool CreateCsvData(ref ExportProtocol exportProtocol)
		{
			try
			{
			    exportProtocol = null;
			    int countOfInseminations = 0;

			    int countOfServices= 0;
			    int countMovements= 0;

			    // Must precede every file step: an empty prefix means no regular technician, and
			    // PrepareFileName has already shown the error.
			    PrepareFileName();
			    if (startFileWithName.Length == 0)
			    {
			        return false;
			    }

                // Resend mode works only on the export tables: they are emptied, refilled for the
                // DateTimeMin to DateTimeMax span and read back; the directory is neither created
                // nor cleared in this branch.
                if(_resendData)
                {
                    //Clean export tables
                    _exportTablesRepo.CleanExportTables();

                    //Backup Inseminations and services with datetime
                    BackupDataForResend();

                    //create dl2
                    if(!CreateInseminationAndServicesFileResend(out countOfInseminations, out countOfServices, out bool FileIsReadyForExport))
                    {
                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportServices));
                        // The flag separates a failed write (true) from data held back because
                        // codesets are missing (false), and this picks the message shown.
                        if(FileIsReadyForExport)
                        {
                            _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .dl2 Datei ");
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessageMainUI("Fehler","Ein Fehler bei der Erstellung von .dl2 Datei, die Codesets fehlen!");
                        }
                        return false;
                    }

                    // countMovements is passed by ref and stays 0 when there are no movement rows.
                    if(!CreateMovementsFileResend(ref countMovements, out bool FileIsReadyForExportMovements))
                    {
                        if (FileIsReadyForExportMovements)
                        {
                            _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .be2 Datei ");
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .be2 Datei, die Codesets fehlen!");
                        }

                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportMovements));
                        return false;
                    }

                    if(!CreateDataEntryLogFile())
                    {
                        _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .lg2 Datei ");
                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportDataEntryLog));
                        return false;
                    }

                    // In a resend the dataset number range comes from the export tables, not from
                    // the unsent records.
                    SetDataAboutExportToSettingsResend(countOfInseminations, countOfServices, countMovements,
                        out ExportProtocol exportProtocolResend);
                    exportProtocol = exportProtocolResend;

                    if (!CreateExportProtocol(exportProtocolResend))
                    {
                        _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von ExportProtocol.txt Datei ");
                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportProtocol));
                        return false;
                    }
                }
                else
                {
                    // Only automatic transfers copy unsent records into the export tables before
                    // the normal files are built.
                    if (_sendAndReceive)
                    {
                        //Backup new Inseminations and services
                        BackupDataForImport();
                    }

                    // Create a new directory for export files - if some alreday
                    // exists, delete all files
                    if (!Directory.Exists(_exportFilesPath))
                    {
                        Directory.CreateDirectory(_exportFilesPath);
                    }
                    else
                    {
                        // An existing directory is emptied so files left from an earlier run with
                        // another prefix are not exported together with this one.
                        DeleteAllFilesToExport();
                    }

                    // Reused as the out flag of the .dl2 and .be2 steps, which always overwrite
                    // this initial value.
                    var FileIsReadyForExport = true;


                    //Create .bs2 file
                    if(!CreateBullStocksFile())
                    {
                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportBullStocks));
                        _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .bs2 Datei ");
                        return false;
                    }

                    //Create .dl2 file
                    if(!CreateInseminationAndServicesFile(out countOfInseminations,out countOfServices,out FileIsReadyForExport))
                    {
                        if (FileIsReadyForExport)
                        {
                            _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .dl2 Datei ");
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .dl2 Datei, die Codesets fehlen!");
                        }

                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportServices));
                        return false;
                    }

                    //Create in2 file
                    if(!CreateInventoryFile())
                    {
                        _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .in2 Datei ");
                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportInventory));
                        return false;
                    }

                    //Create lk2 file
                    if(!CreateStorageForFarms())
                    {
                        _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .lk2 Datei ");
                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportStoragesForFarms));
                        return false;
                    }

                    //Create lb2 file
                    if(!CreateStorageForBulls())
                    {
                        _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .lb2 Datei ");
                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportStoragesForBulls));
                        return false;
                    }

                    //Create be2 file
                    if(!CreateMovementsFile(out countMovements,out FileIsReadyForExport))
                    {
                        if (FileIsReadyForExport)
                        {
                            _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .be2 Datei ");
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .be2 Datei, die Codesets fehlen!");
                        }

                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportMovements));
                        return false;
                    }

                    //Create lg2 file
                    if(!CreateDataEntryLogFile())
                    {
                        _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von .lg2 Datei ");
                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportDataEntryLog));
                        return false;
                    }

                    //Set data about new export to settings
                    SetDataAboutExportToSettings(countOfInseminations, countOfServices, countMovements
                        ,out ExportProtocol exportProtocolData);
                    exportProtocol = exportProtocolData;

                    //Create export protocol file
                    if(!CreateExportProtocol(exportProtocolData))
                    {
                        _viewHelper.ShowDialogMessageMainUI("Fehler", "Ein Fehler bei der Erstellung von ExportProtocol.txt Datei ");
                        _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + ":" + R.GetString(Resource.String.ErrorMessageCantExportProtocol));
                        return false;
                    }
                }
				return true;
			}
			catch (Exception ex)
			
			{
				_logger.ErrorFormat("Exception int CreateCsvData " + ex.Message);
				Console.WriteLine("Exception int CreateCsvData " + ex.Message);
				return false;
			}
		}

        /// <summary>
        /// Fills the export tables with inseminations, services and movements inside the span,
        /// using copies of the two bounds.
        /// </summary>
        private void BackupDataForResend()
	    {
	        var dateTimeMin = DateTimeMin;
	        var dateTimeMax = DateTimeMax;

            _exportTablesRepo.ExportInseminationsDateSpan(dateTimeMin,dateTimeMax);
            _exportTablesRepo.ExportServicesDateSpan(dateTimeMin,dateTimeMax);
            _exportTablesRepo.ExportMovementsDateSpan(dateTimeMin,dateTimeMax);
	 
	    }

        /// <summary>
        /// Returns true when there are no movement rows or when the .be2 file exists after writing.
        /// It returns false when the table is null, codesets are missing (FileIsReadyForExport
        /// false) or the write left no file. countMovements changes only when rows exist.
        /// </summary>
        private bool CreateMovementsFileResend(ref int countMovements, out bool FileIsReadyForExport)
		{
			bool movementsFileExists = false;
		    FileIsReadyForExport = true;
			// Specify the export file name
			string exportFile = Path.Combine(_exportFilesPath, startFileWithName + ".be2");

			// Load data from the database into a data table
		    DataTable dt = _exportTablesRepo.GetDTMovements(ref FileIsReadyForExport);

            

            // Export the data table to a csv file
            if (dt != null && FileIsReadyForExport)
			{

			    if (dt.Rows != null && dt.Rows.Count > 0)
			    {
			        countMovements = dt.Rows.Count;

			        ExportCSV exportCsv = new ExportCSV
			        {
			            DataToExport = dt
			        };
			        exportCsv.ExportToFile(exportFile);
			    }
			    else
			    {
			        movementsFileExists = true;
			        _logger.InfoFormat(R.GetString(Resource.String.MessageNoMovementsToExport));
			    }


				if (File.Exists(exportFile))
				{
					movementsFileExists = true;
				}
			}

			return movementsFileExists;
		}
	    /// <summary>
	    /// Same pattern for .dl2, built from the export tables, but the counts come from separate
	    /// amount queries, not from the row count of the combined table. With missing codesets or a
	    /// null table both counts are 0, an error is logged and false is returned.
	    /// </summary>
	    private bool CreateInseminationAndServicesFileResend(out int countOfInseminations, out int countOfServices , out bool fileIsReadyForExport)
		{
			var inseminationsFileExists = false;
			fileIsReadyForExport = true;

			var exportFile = Path.Combine(_exportFilesPath, startFileWithName + ".dl2");

		    var dateTimeMax = DateTimeMax;
		    var dateTimeMin = DateTimeMin;

            DataTable dt = _exportTablesRepo.GetDTInseminationsAndServices(ref fileIsReadyForExport);
		    if (fileIsReadyForExport && dt != null)
		    {
		        countOfInseminations = _exportTablesRepo.GetAmountOfInseminations();
			    countOfServices = _exportTablesRepo.GetAmountOfServices();

			    if (dt.Rows != null && dt.Rows.Count > 0)
			    {
			        ExportCSV exportCsv = new ExportCSV()
			        {
			            DataToExport = dt
			        };
			        exportCsv.ExportToFile(exportFile);
			    }
			    else
			    {
			        inseminationsFileExists = true;
			        _logger.InfoFormat(R.GetString(Resource.String.MessageNoInseminationsOrServicesToExport));
			    }

			    if (File.Exists(exportFile))
			    {
			        inseminationsFileExists = true;
			    }
            }
		    else
		    {
		        countOfInseminations = 0;
		        countOfServices = 0;
                _logger.ErrorFormat($"Codesets fehlen. Diese müssen erneut importiert werden!");
            }


            return inseminationsFileExists;
		}

	    /// <summary>
	    /// Empties the export tables, then copies unsent inseminations when there is at least one.
	    /// Unsent movements are copied when free and prepaid destruction movements together number
	    /// at least one, e.g. 0 free plus 2 prepaid triggers the copy. Both results start as true,
	    /// so a skipped copy is logged as true.
	    /// </summary>
	    private void BackupDataForImport()
	    {
	        _exportTablesRepo.CleanExportTables();

	        var insRep = new RepositoryInseminationsSqlite();
	        var movRep = new RepositoryMovementsSqlite();
	        

	        var ExportInseminationNotSuccesfull = true;
	        var ExportMovementsNotSuccesfull = true;

	        var countInseminationsNotSend = insRep.GetAllNotSendInseminations().Count;
	        if (insRep.GetAllNotSendInseminations().Count > 0)
	        {
                  ExportInseminationNotSuccesfull = _exportTablesRepo.ExportInseminationsNotSend();
	        }

	        var countDestructionMovementOfFreeBullStocks = movRep.GetAllDestructionMovementOfFreeBullStocks(true).Count;
	        var countDestructionMovementOfPrepaidBullStocks = movRep.GetAllDestructionMovementOfPrepaidBullStocks(true).Count;

	        if(countDestructionMovementOfFreeBullStocks+countDestructionMovementOfPrepaidBullStocks>0)
	        {
	            ExportMovementsNotSuccesfull = _exportTablesRepo.ExportMovementsNotSend();
	        }
            
	        _logger.InfoFormat("Amount of not send insemination:" + countInseminationsNotSend);
	        _logger.InfoFormat("Backup Inseminations to Export:" + ExportInseminationNotSuccesfull.ToString());
	        _logger.InfoFormat("Amount of not send DestructionMovementOfFreeBullStocks:" + countDestructionMovementOfFreeBullStocks);
	        _logger.InfoFormat("Amount of not send DestructionMovementOfPrepaidBullStocks:" + countDestructionMovementOfPrepaidBullStocks);
	        _logger.InfoFormat("Backup Movements to Export:" + ExportMovementsNotSuccesfull.ToString());
        }

        /// <summary>
        /// Copies log.pr2 from the import directory unless createNew is set or no such file exists,
        /// then appends one line personalNumber;employeeNumber;dd.MM.yyyy;HH:mm for the current
        /// user. With createNew the file is overwritten with that single line. Any exception yields
        /// false.
        /// </summary>
        public bool CreateConnectionProtocolFile(bool createNew = false)
        {
            // Check if the exported file exists and get the content if so
            string fullFileName = Path.Combine(_viewHelper.DirectoryImport, "log.pr2");
            string fullPathExportPrFile = Path.Combine(_exportFilesPath, "log.pr2");

            try
            {
                if (File.Exists(fullFileName) && !createNew)
                {
                    File.Copy(fullFileName, fullPathExportPrFile,true);
                }

                // Append the line with regard information to the new file
                using (var sw = new StreamWriter(fullPathExportPrFile, !createNew))
                {
                    var personalNumberOfRegularTechnician = _settingsHelper.GetCurrentUser()?.PersonalNumber;
                    var numberOfEmployee = _settingsHelper.GetCurrentNumberOfEmployee();

                    var dateOfRegistration = DateTime.Now.ToString("dd.MM.yyyy");
                    var timeOfRegistration = DateTime.Now.ToString("HH:mm");

                    var currentLine = $"{personalNumberOfRegularTechnician};{numberOfEmployee};{dateOfRegistration};{timeOfRegistration}";
                    sw.WriteLine(currentLine);
                }


                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

		/// <summary>
		/// Stamps the run time and builds the prefix from the regular technician's personal number
		/// and the current employee number. With no regular technician the prefix is emptied and an
		/// error is shown and logged, which makes CreateCsvData stop.
		/// </summary>
		private void PrepareFileName()
		{
			User regularTechnician = _settingsHelper.GetRegularTechnician();
		    var numberOfEmployee = _settingsHelper.GetCurrentNumberOfEmployee();

			_timeStampForExport = DateTime.Now;

            if (regularTechnician == null)
			{
			    startFileWithName = "";
			    _viewHelper.ShowDialogMessageMainUI(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorMessageInvalidRegularTechnicianData));
                _logger.ErrorFormat(R.GetString(Resource.String.HeaderError) + R.GetString(Resource.String.ErrorMessageInvalidRegularTechnicianData));
                return;
			}

		    var numberOfEmployeeToPrint = numberOfEmployee;
		    var personalNumberToPrint = regularTechnician.PersonalNumber;


            // A technician with personal number 123 and employee number 45 gives 123_45_ followed
            // by the date as yyyyMMdd, an underscore and the time as HHmm. The regular technician
            // is used here, while the protocol lines use the current user.
            startFileWithName = $"{personalNumberToPrint}_{numberOfEmployeeToPrint}_{_timeStampForExport.ToString("yyyyMMdd")}_{_timeStampForExport.ToString("HHmm")}";
		}

		/// <summary>
		/// Deletes only files at the top level of the export directory; a failure is logged and
		/// swallowed, so the run goes on with whatever files remain.
		/// </summary>
		private void DeleteAllFilesToExport()
		{
			try

			{
				var files = Directory.GetFiles(_exportFilesPath);
				foreach (var file in files)
				{
					File.Delete(file);
				}
			}
			catch (Exception e)
			{
				_logger.ErrorFormat("ExportHelper::DeleteAllExportFiles:" + e);
			}
		}

		/// <summary>
		/// Same rule as every file method here: a null or empty table counts as success with
		/// nothing written, otherwise success means the file exists after ExportCSV wrote it.
		/// </summary>
		private bool CreateStorageForBulls()
		{
			var bullStorageFileExists = false;

			// Specify the export file name
			var exportFile = Path.Combine(_exportFilesPath, startFileWithName + ".lb2");

            DataTable dt = null;

            dt = _bullStorageRep.GetAllStoragesDT();

            // Export the data table to a csv file
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
			{
				ExportCSV exportCsv = new ExportCSV
				{
					DataToExport = dt
				};
				exportCsv.ExportToFile(exportFile);
			}
			else
			{
				bullStorageFileExists = true;
				_logger.InfoFormat(R.GetString(Resource.String.MessageNoStoragesForBullsToExport));
			}
			if (File.Exists(exportFile))
			{
				bullStorageFileExists = true;
			}
			return bullStorageFileExists;
		}

		private bool CreateStorageForFarms()
		{
			var farmStorageFileExists = false;

			// Specify the export file name
			var exportFile = Path.Combine(_exportFilesPath, startFileWithName + ".lk2");

            DataTable dt = null;

            dt = _farmsStorageRep.GetAllFarmStoragesDT();

            // Export the data table to a csv file
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
			{
				ExportCSV exportCsv = new ExportCSV
				{
					DataToExport = dt
				};
				exportCsv.ExportToFile(exportFile);
			}
			else
			{
				farmStorageFileExists = true;
				_logger.InfoFormat(R.GetString(Resource.String.MessageNoStoragesForFarmToExport));
			}
			if (File.Exists(exportFile))
			{
				farmStorageFileExists = true;
			}
			return farmStorageFileExists;
		}

		/// <summary>
		/// Inventory entries are read with the argument true and follow the same no-rows-is-success
		/// rule.
		/// </summary>
		private bool CreateInventoryFile()
		{
			var inventoryFileExists = false;

			// Specify the export file name
			var exportFile = Path.Combine(_exportFilesPath, startFileWithName + ".in2");

			// Load data from the database into a data table
            DataTable dt = null;

            dt = _inventoryRep.GetAllInventoryEntries(true);

            // Export the data table to a csv file
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
			{
				ExportCSV exportCsv = new ExportCSV
				{
					DataToExport = dt
				};
				exportCsv.ExportToFile(exportFile);
			}
			else
			{
				inventoryFileExists = true;
				_logger.InfoFormat(R.GetString(Resource.String.MessageNoInventoriesToExport));
			}

			if (File.Exists(exportFile))
			{
				inventoryFileExists = true;
			}

			return inventoryFileExists;
		}

		/// <summary>
		/// Reads the .dl2 rows from the process repository. The counts are taken from unsent
		/// inseminations and services whether or not the file is written, so they are set even when
		/// false is returned for missing codesets.
		/// </summary>
		private bool CreateInseminationAndServicesFile(out int inseminations,out int services,out bool fileIsReadyForExport)
		{

			var inseminationsFileExists = false;
            fileIsReadyForExport = true;

		    var exportFile = Path.Combine(_exportFilesPath, startFileWithName + ".dl2");

            DataTable dt = _processRep.GetAllProcessesWithInseminationsAndServices(out fileIsReadyForExport);

		    inseminations = _inseminationsRepo.GetAllNotSendInseminations().Count;
		    services = _servicesRepo.GetAmountOfNotSendServices();

            // With missing codesets or a null table no file is written and false is returned.
            if (fileIsReadyForExport && dt != null)
            {
                if (dt.Rows != null && dt.Rows.Count > 0)
                {
                    ExportCSV exportCsv = new ExportCSV
                    {
                        DataToExport = dt
                    };
                    exportCsv.ExportToFile(exportFile);
                }
                else
                {
                    inseminationsFileExists = true;
                    _logger.InfoFormat(R.GetString(Resource.String.MessageNoInseminationsOrServicesToExport));
                }

                if (File.Exists(exportFile))
                {
                    inseminationsFileExists = true;
                }

            }

            return inseminationsFileExists;
		}

		/// <summary>
		/// First file of a normal run; an empty or null table is success with no file.
		/// </summary>
		private bool CreateBullStocksFile()
		{

			var bullStocksFileExists = false;
			var exportFile = Path.Combine(_exportFilesPath, startFileWithName + ".bs2");

            DataTable dt = null;

            dt = _bullStocksRep.GetAllBullStocksFromDatabase();

            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
			{
				var exportCsv = new ExportCSV
				{
					DataToExport = dt
				};
				exportCsv.ExportToFile(exportFile);
			}
			else
			{
				bullStocksFileExists = true;
				_logger.InfoFormat(R.GetString(Resource.String.MessageNoBullStocksToExport));
			}

			if (File.Exists(exportFile))
			{
				bullStocksFileExists = true;
			}

			return bullStocksFileExists;
		}

		/// <summary>
		/// countMovements is the row count of the table, e.g. 4 movement rows put 4 into the
		/// protocol; the out flag is read by the caller to choose its message.
		/// </summary>
		private bool CreateMovementsFile(out int countMovements,out bool fileIsReafyForExport)
		{
			bool movementsFileExists = false;
		    fileIsReafyForExport = true;
			// Specify the export file name
			string exportFile = Path.Combine(_exportFilesPath,
				startFileWithName + ".be2");

			// Load data from the database into a data table
		    var dt = _movementsRepo.GetAllMovementsOfAnyType(out fileIsReafyForExport);
		    countMovements = dt.Rows.Count;

			// Export the data table to a csv file
			if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
			{
				ExportCSV exportCsv = new ExportCSV
				{
					DataToExport = dt
				};
				exportCsv.ExportToFile(exportFile);
			}
			else
			{
				movementsFileExists = true;
				_logger.InfoFormat(R.GetString(Resource.String.MessageNoMovementsToExport));
			}

			if (File.Exists(exportFile))
			{
				movementsFileExists = true;
			}

			return movementsFileExists;
		}

		/// <summary>
		/// Written in both runs from all data entries; as elsewhere, no rows returns true.
		/// </summary>
		private bool CreateDataEntryLogFile()
		{
			bool inseminationsFileExists = false;
			// Specify the export file name
			string exportFile = Path.Combine(_exportFilesPath,
				startFileWithName + ".lg2");

			// Load data from the database into a data table
		    var dt = _dataEntryLogRepo.GetAllDataEntries();

            // Export the data table to a csv file
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
			{
				ExportCSV exportCsv = new ExportCSV
				{
					DataToExport = dt
				};
				exportCsv.ExportToFile(exportFile);
			}
			else
			{
				inseminationsFileExists = true;
				_logger.InfoFormat(R.GetString(Resource.String.MessageNoDataEntryLogToExport));
			}

			if (File.Exists(exportFile))
			{
				inseminationsFileExists = true;
			}

			return inseminationsFileExists;
		}

		/// <summary>
		/// Continues the technician's .pl2 history: an existing file from the import directory is
		/// copied over and the line appended, otherwise a new file is started. The line is
		/// yyyyMMdd;HHmm;personalNumber;employeeNumber;inseminations;services;movements, so counts
		/// of 3, 2 and 1 end it with ;3;2;1. Returns whether the file exists afterwards, so a
		/// failed append still returns true when the copied file is there.
		/// </summary>
		private bool CreateExportProtocol(ExportProtocol exportProtocol)
		{
			bool fileExists = false;
			bool createNew = true;

			string exportFile = Path.Combine(_exportFilesPath,
				_settingsHelper.GetRegularTechnician()?.PersonalNumber+".pl2");

			// Needs a regular technician, which PrepareFileName has already required. A throw here
			// or from File.Copy, both outside the try, ends in CreateCsvData's catch.
			User user = _settingsHelper.GetRegularTechnician();
			var fileIn = Path.Combine(_viewHelper.DirectoryImport, user.PersonalNumber + ".pl2");

			// Check if the exported file exists and get the content if so
			if (File.Exists(fileIn))
			{
				createNew = false;
				File.Copy(fileIn, exportFile,true);
			}

			try
			{

				// Append the export entry to the export summary file
				using (StreamWriter sw = new StreamWriter(exportFile, !createNew))
				{
					string timestamp1 = exportProtocol.TimeStamp.ToString("yyyyMMdd");
					string timestamp2 = exportProtocol.TimeStamp.ToString("HHmm");
					string reg_tech_pers_number = _settingsHelper.GetCurrentUser()?.PersonalNumber;
					string number_of_emp = _settingsHelper.GetCurrentNumberOfEmployee();
					int serials_to_write = exportProtocol.AmountOfInseminations;
					int proofs = exportProtocol.AmountOfServices;
					int move_datasets = exportProtocol.AmountOfMovements;

					string exportText = $"{timestamp1};{timestamp2};{reg_tech_pers_number};{number_of_emp};{serials_to_write};{proofs};{move_datasets}";
					sw.WriteLine(exportText);
				}

			}
			catch (Exception e)
			{
				_logger.ErrorFormat(R.GetString(Resource.String.ErrorMessageCantExportProtocol));
			}

			if (File.Exists(exportFile))
			{
				fileExists = true;
			}
			return fileExists;
		}

	    /// <summary>
	    /// Builds the protocol from the smallest and highest dataset numbers in the export tables
	    /// plus the given counts and the run timestamp, and saves it through the protocol
	    /// repository.
	    /// </summary>
	    private void SetDataAboutExportToSettingsResend(int inseminations, int services, int countMovements,
	        out ExportProtocol exportProtocol)
	    {

	        exportProtocol = null;

            RepositoryExportProtocolSqlite repo = new RepositoryExportProtocolSqlite();
            RepositorySettingsSqlite repoSettings = new RepositorySettingsSqlite();

            //query counts as on export

            var smalestDSId = _exportTablesRepo.GetSmallestDatasetNumberOfSendInseminationsAndServicesForResend();
            var highestDSId = _exportTablesRepo.GetLatestDatasetNumberOfSendInseminationsAndServicesForResend();

            exportProtocol = new ExportProtocol(
                smalestDSId,
                highestDSId,
                inseminations,
                services,
                countMovements,
                _timeStampForExport,
                _settingsHelper.GetCurrentUser()?.PersonalNumber);
            repo.SaveExportProtocol(exportProtocol);

            _logger.InfoFormat("Data was exported,ExportProtocol:" + smalestDSId, highestDSId, inseminations, services, countMovements, _timeStampForExport.ToString("dd.MM.yyyy HH:mm:ss"));
	    }

        /// <summary>
        /// Same as the resend variant, but the dataset number range is taken from the unsent
        /// inseminations and services, the records a normal run exports.
        /// </summary>
        private void SetDataAboutExportToSettings(int inseminations, int services,int countMovements,out ExportProtocol exportProtocol)
		{

		    exportProtocol = null;

            RepositoryExportProtocolSqlite repo = new RepositoryExportProtocolSqlite();
		    RepositorySettingsSqlite repoSettings = new RepositorySettingsSqlite();

            //query counts as on export
            
		    var smalestDSId = _inseminationsRepo.GetSmallestDatasetNumberOfNotSendInseminationsAndServices();
		    var highestDSId = _inseminationsRepo.GetLatestDatasetNumberOfNotSendInseminationsAndServices();

		    exportProtocol = new ExportProtocol(
		        smalestDSId,
                highestDSId,
                inseminations,
                services,
		        countMovements,
                _timeStampForExport,
                _settingsHelper.GetCurrentUser()?.PersonalNumber);
		    repo.SaveExportProtocol(exportProtocol);

            _logger.InfoFormat("Data was exported,ExportProtocol:"+ smalestDSId, highestDSId,inseminations, services,countMovements, _timeStampForExport.ToString("dd.MM.yyyy HH:mm:ss"));
		}

	}
}
