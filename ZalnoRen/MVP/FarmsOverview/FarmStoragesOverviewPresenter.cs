/*
 * Builds and shows an editable table of storage locations, giving a container and a shelf per
 * farm, saves cell edits to the storage repository, and exports the table as a PDF. InitializeView
 * attaches the presenter and calls SetDefaultValues. That loads the sort mode, starts the progress
 * bar and launches ShowTable on a background thread, which builds the headers and rows and then
 * hands them to the view on the UI thread. Each row's cells are name, number, container, shelf and
 * a highlight value at index 4. OnContainerChanged, OnShelfChanged and
 * ProveIfFarmsfromStorageStillPresent all use these shared rows by index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Graphics;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV;
using ZalnoRen.MVP.FarmDetails;
using ZalnoRen.MVP.MvpInterfaces;
using Environment = System.Environment;
using Color = Android.Graphics.Color;
using Path = System.IO.Path;

namespace ZalnoRen.MVP.FarmsOverview
{
	public class FarmStoragesOverviewPresenter : IFarmStoragesOverviewPresenter
    {
	    /// <summary>
	    /// Sort mode read by PrepareHeadersForFarmsTable to mark the sorted column; it is loaded
	    /// from settings or replaced through OnTableSortingModeChanged.
	    /// </summary>
	    private TableSortingMode _currentSortingType;
	    private IFarmStoragesOverviewView _farmStoragesOverview;
        private IViewHelper _viewHelper;

	    private List<TableHeaderColumn> _headerForFarmsTable;
	    private List<TableContentRow> _rowsForFarmsTable;
        /// <summary>
        /// Last table-building thread started, checked so that a second builder is not started
        /// while one is still running.
        /// </summary>
        private Thread _currenTableThread;

        private bool _buildingTable = false;

        private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        private RepositoryFarmStoragesSqlite _farmStorageRep = new RepositoryFarmStoragesSqlite();
		private SettingsHelper _settingsHelper = new SettingsHelper();

		

        /// <summary>
        /// Row index restored in the view after the table is shown; -1 means no row is selected.
        /// </summary>
        private int currentSelectedPosition = -1;
        /// <summary>
        /// Its ARGB value is written into cell 4 for storages whose farm is not among the farms
        /// with prepaid bull stocks.
        /// </summary>
        private Color _currentHighlightColor = Color.DarkRed;
        private log4net.ILog _logger = log4net.LogManager.GetLogger("FarmStoragesOverviewPresenter");

        public FarmStoragesOverviewPresenter(IFarmStoragesOverviewView view, IViewHelper viewManager)
	    {
            _farmStoragesOverview = view;
	        _viewHelper = viewManager;
            _farmStoragesOverview.MyViewCreated += InitializeView;		   
        }

        private void PrepareHeadersForFarmsTable()
        {
            _headerForFarmsTable = new List<TableHeaderColumn>();

            // Column widths are 44, 30, 13, 13 and 0; the fifth, zero-width column lines up with
            // cell index 4, the highlight value.
            _headerForFarmsTable.Add(new TableHeaderColumn(Helper.R.GetString(Resource.String.FieldName), 44, typeof(string), TextAlign.LEFT, true));
            _headerForFarmsTable.Add(new TableHeaderColumn(Helper.R.GetString(Resource.String.FieldNumber), 30, typeof(int), TextAlign.LEFT, true));
            _headerForFarmsTable.Add(new TableHeaderColumn(Helper.R.GetString(Resource.String.FieldB), 13, typeof(int), TextAlign.LEFT, true));
            _headerForFarmsTable.Add(new TableHeaderColumn(Helper.R.GetString(Resource.String.FieldShelf), 13, typeof(int), TextAlign.LEFT, true));
            _headerForFarmsTable.Add(new TableHeaderColumn(Helper.R.GetString(Resource.String.FieldShelf), 0, typeof(int), TextAlign.LEFT, true));

            // A stored sort column index beyond the header count is ignored; for example,
            // NumberOfColumn 5 with five headers marks no column.
            if (this._currentSortingType != null && _headerForFarmsTable.Count > this._currentSortingType.NumberOfColumn)
            {
                _headerForFarmsTable[this._currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                _headerForFarmsTable[this._currentSortingType.NumberOfColumn].IsSortAscending = this._currentSortingType.AcsColumn;
            }

            // Columns 2 and 3 are the editable container and shelf cells, matching the indices
            // written by OnContainerChanged and OnShelfChanged.
            this._headerForFarmsTable[2].IsEditTextColumn = true;
            this._headerForFarmsTable[2].FormatErrorCurrentCell = true;

            this._headerForFarmsTable[3].IsEditTextColumn = true;
            this._headerForFarmsTable[3].FormatErrorCurrentCell = true;

            this._headerForFarmsTable[4].HighlightTextOfCurrentLine = true;
        }

        private void PrepareRowsForFarmsTable()
        {
	        UserRole currentRole = _settingsHelper.GetRoleForCurrentUserSession();
            this._rowsForFarmsTable = new List<TableContentRow>();
		    List<Farm> allFarms = null;

			// When no storages exist yet, they are created from the existing bull stocks for the
			// current role, and the list is then read again.
			if (this._farmStorageRep.GetAllStorages().Count == 0)
			{
                this._farmStorageRep.CreateStorageFarmsForExisitingBullStocks(currentRole);
            }

			List<FarmStorage> storages = this._farmStorageRep.GetAllStorages();
			allFarms = this._farmRep.GetFarmsWithPrepaidBullStocks(currentRole);

            List<string> cellsData = new List<string>();

		   foreach (FarmStorage storage in storages)
		   {
                cellsData = null;
		        cellsData = new List<string>();

		        cellsData.Add(storage.FarmName);
		        cellsData.Add(storage.FarmNumber);

		        // A value of 0 is shown as an empty cell, for example Container 0 gives "" and 7
		        // gives "7"; parsing "" on save yields 0 again.
		        cellsData.Add((storage.Container.ToString().Equals("0")) ? "" : storage.Container.ToString());
		        cellsData.Add((storage.Shelf.ToString().Equals("0")) ? "" : storage.Shelf.ToString());
			   // A storage whose farm number matches none of the prepaid farms gets the highlight
			   // color's ARGB as a decimal string, and otherwise an empty string.
			   if (allFarms.Where(r =>r.Number == storage.FarmNumber).FirstOrDefault()== null)
			   {
				   int color = _currentHighlightColor.ToArgb();
				   cellsData.Add(color.ToString());
			   }else
			   {
				   cellsData.Add("");
			   }

               
		        // The storage Id is the row tag; UpdateCurrentStorageAndRefreshView uses it as the
		        // Id of the FarmStorage it saves.
		        this._rowsForFarmsTable.Add(new TableContentRow(storage.Id,cellsData));
		   }
        }

        private void SetDefaultValues()
        {
            // Falls back to column 0 ascending when no sort mode was saved for this view.
            TableSortingMode passedValue = this._settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.FarmStoragesOverview);
            if (passedValue != null)
            {
                _currentSortingType = passedValue;
            }
            else
            {
                this._currentSortingType = new TableSortingMode(ViewDefinitions.FarmStoragesOverview, 0, true);
            }


	        this._viewHelper.ProgressBarStart(Helper.R.GetString(Resource.String.MessagePreparingData));


            if(!this._buildingTable)
            {
                // The field is copied locally and read behind a memory barrier because it is
                // written after a thread starts and checked again on later calls.
                Thread tableBuilderThread = _currenTableThread;
                Thread.MemoryBarrier();

                if (tableBuilderThread == null || !tableBuilderThread.IsAlive)
                {
                    tableBuilderThread = new Thread(new ParameterizedThreadStart(ShowTable));
                    // Background thread, so it does not keep the process alive.
                    tableBuilderThread.IsBackground = true;
                    tableBuilderThread.Name = "FSTableThread";
                    tableBuilderThread.Start();
                    Thread.MemoryBarrier();
                    _currenTableThread = tableBuilderThread;
                }
            }
        }

        /// <summary>
        /// Runs on the background thread; every view and navigation call is posted to the UI
        /// thread.
        /// </summary>
        private void ShowTable(object obj)
        {
            PrepareHeadersForFarmsTable();
            PrepareRowsForFarmsTable();

            this._viewHelper.RunOnUiThread(() =>
            {
                if (!this._viewHelper.IsSdkOlderThenLolipop && !_viewHelper.IsSdkOlderThenLolipop)
                {
                    this._viewHelper.InitializeNavigation();
                }

                this._viewHelper.ProgressBarStop();

                this._farmStoragesOverview.ShowTableOfFarms(_rowsForFarmsTable, _headerForFarmsTable, _currentSortingType);
                // Selection is restored only after the table has been handed to the view.
                this._farmStoragesOverview.RestoreSelection(currentSelectedPosition);
            });
        }

        private void UpdateCurrentStorageAndRefreshView(int position)
        {
            int container = -1;
            int shelf = -1;

          // TryParse sets the value to 0 when the cell is empty or not a number, so a cleared cell
          // is saved as 0.
          int.TryParse(this._rowsForFarmsTable[position].CellsData[2], out container);
		  int.TryParse(this._rowsForFarmsTable[position].CellsData[3], out shelf);

            FarmStorage currentStorage = new FarmStorage(this._rowsForFarmsTable[position].Tag, this._rowsForFarmsTable[position].CellsData[0], this._rowsForFarmsTable[position].CellsData[1], container, shelf);
			// A failed update shows an error dialog; the edited cell in memory keeps the new
			// value.
			if(!this._farmStorageRep.UpdateFarmStorage(currentStorage))
			{
                this._viewHelper.ShowDialogMessage(Helper.R.GetString(Resource.String.HeaderError), Helper.R.GetString(Resource.String.ErrorMessageCantUpdateFarmStorage));
            }
            
         // Navigation is reinitialised only on Lollipop or newer.
         if (!this._viewHelper.IsSdkOlderThenLolipop)
            {
                this._viewHelper.InitializeNavigation();
            }
        }
        /// <summary>
        /// Exports the rows the view currently holds, in the view's order. It returns the full path
        /// of the created PDF, or an empty string when there are no rows or creation fails.
        /// </summary>
        private string GeneratePDF()			
		{
			List<TableContentRow> storages = this._farmStoragesOverview.TableContentRows;

			var exportColumns = new List<Peltator.Pdf.Generator.Domain.ColumnInfo>();
			System.Data.DataTable dt = new System.Data.DataTable("Lagerorte");
			dt.Columns.Add("Betrieb", typeof(String)).AllowDBNull = true;
			dt.Columns.Add("Nummer", typeof(String)).AllowDBNull = true;
			dt.Columns.Add("Behälter", typeof(String)).AllowDBNull = true;
			dt.Columns.Add("Fach", typeof(String)).AllowDBNull = true;

			foreach (TableContentRow row in storages)
			{
				System.Data.DataRow dr = dt.NewRow();
				dr["Betrieb"] = row.CellsData[0];
				dr["Nummer"] = row.CellsData[1];
				dr["Behälter"] = row.CellsData[2];
				dr["Fach"] = row.CellsData[3];
				dt.Rows.Add(dr);
		   }

			// Column definitions and the file are produced only when at least one row exists;
			// otherwise a toast is shown and an empty path is returned.
			if (dt.Rows.Count != 0)
			{
				exportColumns.Add(new Peltator.Pdf.Generator.Domain.ColumnInfo() { ColumnIndex = 0, DisplayName = "Betrieb", HorizAlign = Peltator.Pdf.Generator.Domain.HorizontalAlignment.Left, ValueFormat = (string)null, ProportionalDistribution = 4.5 });
				exportColumns.Add(new Peltator.Pdf.Generator.Domain.ColumnInfo() { ColumnIndex = 1, DisplayName = "Nr.", HorizAlign = Peltator.Pdf.Generator.Domain.HorizontalAlignment.Left, ValueFormat = (string)null, ProportionalDistribution = 4.0d });
				// Container and shelf are centred with the "#0" format; ProportionalDistribution
				// values 4.5, 4, 1.5 and 1 set the relative column widths.
				exportColumns.Add(new Peltator.Pdf.Generator.Domain.ColumnInfo() { ColumnIndex = 2, DisplayName = "Behälter", HorizAlign = Peltator.Pdf.Generator.Domain.HorizontalAlignment.Center, ValueFormat = "#0", ProportionalDistribution = 1.5d });
				exportColumns.Add(new Peltator.Pdf.Generator.Domain.ColumnInfo() { ColumnIndex = 3, DisplayName = "Fach", HorizAlign = Peltator.Pdf.Generator.Domain.HorizontalAlignment.Center, ValueFormat = "#0", ProportionalDistribution = 1.0d });



				User currentUser = this._settingsHelper.GetCurrentUser();
				// The file name is stamped with the current time down to seconds, so repeated
				// exports get separate files.
				FileInfo file = new FileInfo(Path.Combine(this._viewHelper.DirectoryDocuments, string.Format("Lagerorte_Nach Betrieben_Liste-{0:ddMMyyyy-HHmmss}.pdf", DateTime.Now)));
				string header = "Lagerorte nach Betrieben vom " + DateTime.Now.ToString("d") + Environment.NewLine + string.Format("Techniker: {0} {1}", currentUser.PersonalNumber, currentUser.Name);

				Peltator.Pdf.Generator.Domain.PrintModules modules = new Peltator.Pdf.Generator.Domain.PrintModules();
				modules.Add(new Peltator.Pdf.Generator.Modules.HeaderSimpleText(header, Peltator.Pdf.Generator.Domain.Color.Black));
				modules.Add(new Peltator.Pdf.Generator.Modules.FooterSimplePageNumber());
                modules.Add(new Peltator.Pdf.Generator.Modules.ContentTable(dt, exportColumns));

				Peltator.Pdf.Generator.Document document = new Peltator.Pdf.Generator.Document { MarginLeft = 35, MarginRight = 35, MarginTop = 33, MarginBottom = 66 };
				// The font is Helvetica at size 10; only a successful Create returns the path,
				// which OnPrintCalled checks against an empty string.
				if (document.Create(modules, file, Peltator.Pdf.Generator.Domain.FontFace.Helvetica, 10))
				{
					return file.FullName;
				}
				return string.Empty;
			}

			this._viewHelper.ShowToastMessageMainUI("Es sind keine Lagerorte vorhanden, die ausgedruckt werden können!");
			return string.Empty;
        }

       


        #region IPresenter

        public object GUI { get { return this._farmStoragesOverview; } }

	    public void InitializeView()
	    {
	        // The presenter is attached before the defaults and the table thread are started.
	        this._farmStoragesOverview.onAttach(this);
	        this.SetDefaultValues();
	    }

        #endregion

        public void OnContainerChanged(int position, int value)
        {
            // The position indexes the shared rows; the cell is updated first because the save
            // reads the whole row back from the cells.
            this._rowsForFarmsTable[position].CellsData[2] = value.ToString();
            this.UpdateCurrentStorageAndRefreshView(position);
        }

        public void OnShelfChanged(int position, int value)
        {
            this._rowsForFarmsTable[position].CellsData[3] = value.ToString();
            this.UpdateCurrentStorageAndRefreshView(position);
        }

		/// <summary>
		/// Asks once per affected row whether to delete its storage. A row is affected when its
		/// farm number no longer exists or when its highlight cell is non-empty. The dialogs are
		/// opened without waiting for earlier answers. On yes, every storage with that farm number
		/// is deleted; a failed delete is logged and navigation is not reinitialised.
		/// </summary>
		public void ProveIfFarmsfromStorageStillPresent()
		{
			List<FarmStorage> storages = this._farmStorageRep.GetAllStorages();

			foreach (TableContentRow trw in this._rowsForFarmsTable)
			{
				if (this._farmRep.GetFarmWithFarmNumber(trw.CellsData[1]) == null)
				{
                    this._viewHelper.ShowDialogYesNo(Helper.R.GetString(Resource.String.HeaderWarning), string.Format(Helper.R.GetString(Resource.String.MessageDeleteFarmFromStorage), trw.CellsData[0], trw.CellsData[1]), Helper.R.GetString(Resource.String.ButtonTextYes), Helper.R.GetString(Resource.String.ButtonTextNo), () =>
					{
						if (!this._farmStorageRep.DeleteStorageWithFarmNumber(trw.CellsData[1]))
						{
							this._logger.ErrorFormat(Helper.R.GetString(Resource.String.ErrorMessageCantDeleteFarmStorage) + trw.CellsData[1]);
							return;
						}

						if (!this._viewHelper.IsSdkOlderThenLolipop)
						{
							this._viewHelper.InitializeNavigation();
						}
					}, () => { });

				}else if (trw.CellsData[4].Length > 0)
				{
                    this._viewHelper.ShowDialogYesNo(Helper.R.GetString(Resource.String.HeaderWarning), string.Format(Helper.R.GetString(Resource.String.MessageDeleteFarmFromStorage), trw.CellsData[0], trw.CellsData[1]), Helper.R.GetString(Resource.String.ButtonTextYes), Helper.R.GetString(Resource.String.ButtonTextNo), () =>
					{
						if (!this._farmStorageRep.DeleteStorageWithFarmNumber(trw.CellsData[1]))
						{
							this._logger.ErrorFormat(Helper.R.GetString(Resource.String.ErrorMessageCantDeleteFarmStorage) + trw.CellsData[1]);
							return;
						}

						if (!this._viewHelper.IsSdkOlderThenLolipop)
						{
							this._viewHelper.InitializeNavigation();
						}
					}, () => { });
				}
		   }
		}

	    /// <summary>
	    /// Shows progress, builds the PDF on a new thread and returns to the UI thread to stop
	    /// progress. It then moves the file with ImportDocumentsHelper and opens it only if the
	    /// move returned a non-empty path.
	    /// </summary>
	    public void OnPrintCalled()
	    {
		    this._viewHelper.ProgressBarStart(Helper.R.GetString(Resource.String.MessagePreparingPDF));

			Thread tableBuilderThread = new Thread(() =>
		    {
			    string fileSrc = this.GeneratePDF();
			    string fileDst = string.Empty;

				this._viewHelper.RunOnUiThread(() =>
				{
					this._viewHelper.ProgressBarStop();

					if (fileSrc != string.Empty)
					{
						ImportDocumentsHelper importDocumentsHelper = new ImportDocumentsHelper(this._viewHelper);
						fileDst = importDocumentsHelper.MoveFileToDocuments(fileSrc);
					}

					if (fileDst != string.Empty)
					{
						this._viewHelper.ShowPDF(fileDst);
					}
				});

			    
		    });

		    tableBuilderThread.Start();			    
	    }

	    /// <summary>
	    /// The stored position is passed to RestoreSelection the next time ShowTable runs.
	    /// </summary>
	    public void OnSaveSelection(int position)
	    {

		    this.currentSelectedPosition = position;
        }

        /// <summary>
        /// The mode is stored for the next header build and persisted through the settings helper.
        /// </summary>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            this._currentSortingType = sortingType;
            this._settingsHelper.SaveListSortingType(_currentSortingType);
        }
    }
}
