/*
 * Imports one employee's charge file from a folder and stores the valid charges through the
 * injected charge repository. Import builds the expected file name from the technician and the
 * employee number in the settings, then picks the first matching file. ReadAndValidateChargesFile
 * turns each semicolon-separated line into a Charge. It checks the bull number, farm number and
 * container number with the three Validate methods, which write the accepted values into the
 * shared Charge and report an ErrorType through ref parameters. Rejected lines go into the
 * caller's error list, and the parsed charges are saved together in one repository call at the
 * end.
 */
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using ZalnoRen.Database.RepositoryInterfaces;

namespace ZalnoRen.ImportCSV.charges
{
    public class ImportChargesHelper:ImportHelper
    {
        /// <summary>
        /// Set once by the constructor; GetRepositoryCharges treats a null value as an error and
        /// skips the save.
        /// </summary>
        private IRepositoryCharge _chargesRep;
        /// <summary>
        /// Used only to read the current employee number when building the expected file name.
        /// </summary>
        private SettingsHelper _settingsHelper = new SettingsHelper();

        public ImportChargesHelper(IRepositoryCharge chargesRep)
        {
            _chargesRep = chargesRep;
        }

        /// <summary>
        /// Returns true when no matching file exists. Returns false when no line is valid or the
        /// save fails. Otherwise it returns the read result, which is false as soon as any line was
        /// rejected, even though the valid lines were still saved. The numberOfEmployee parameter
        /// is not read; the employee number comes from the settings.
        /// </summary>
        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            bool success = false;
            bool result = true;

            _viewHelper = viewHelper;

            // For example, personal number "4711" and employee number "02" give "4711_02_n.ch2";
            // both parts are trimmed first.
            var transmitChargesFileEmployeeData = currentTechnician.PersonalNumber.Trim()+ "_" + _settingsHelper.GetCurrentNumberOfEmployee().Trim() +"_n.ch2";

            // Matching uses Contains on the full path, so a name with extra text after the pattern
            // also matches here and is only filtered out by the EndsWith check below.
            var files = Directory.GetFiles(importFilesPath).Where((string name) => name.Contains(transmitChargesFileEmployeeData)).ToArray();
            if (files == null || files.Length == 0)
            {
                Log.InfoFormat(Application.Context.GetString(Resource.String.MessageChargesFileMissing));

                return true;
            }

            var listOfParsedCharges = new List<Charge>();
            // Only the first matching file is imported; any further matches are ignored.
            var newChargesFile = files[0];

            // If the chosen file does not end with the pattern, nothing is read and the method
            // returns true.
            if (newChargesFile != null && newChargesFile.Length > 0 && newChargesFile.Contains(transmitChargesFileEmployeeData) && newChargesFile.EndsWith(transmitChargesFileEmployeeData))
            {
                // Lines that fail are added to listOfErrors. listOfParsedCharges receives only
                // lines that passed every check.
                result = ReadAndValidateChargesFile(newChargesFile, transmitChargesFileEmployeeData, ref listOfErrors, ref listOfParsedCharges, currentTechnician);

                if (listOfParsedCharges.Count > 0)
                {
                    // The success flag stays false if the repository is null, because the callback
                    // that sets it is then never run.
                    GetRepositoryCharges(repo =>
                    {
                        success = repo.SaveChargesIntoDB(listOfParsedCharges);
                    },
                    erorMsg =>
                    {
                        Log.Error(erorMsg);
                    });

                    if (!success)
                    {
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveChargesIntoDB));

                        return false;
                    }
                }
                else
                {
                    // This branch is also reached when the file vanished before reading, since
                    // ReadAndValidateChargesFile then returns true with an empty list.
                    Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNoValidChargesToSave));

                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false if any line is rejected or an exception occurs. Lines already added to
        /// listOfCharges before an exception remain in the list, and Import still saves them.
        /// </summary>
        private bool ReadAndValidateChargesFile(string filePath, string fileName, ref List<ImportErrorProtocol> listOfErrors, ref List<Charge> listOfCharges, User currentTechnician)
        {
            Log.InfoFormat("Die Chargen-Datei [" + fileName + "] wird importiert...");

            var result = true;

            try
            {
                if (File.Exists(filePath))
                {
                    // The file is opened read-only and shared for reading, so other readers are
                    // not blocked during the import.
                    using (var input = new FileStream(filePath, FileMode.Open, FileAccess.Read,
                               FileShare.Read))
                    using (TextReader tr = new StreamReader(input, _encoding))
                    {
                        string line;
                        // Counts from 1 and is used only in log messages; the error protocol
                        // records the raw line instead.
                        var lineNumber = 0;

                        Charge parsedCharge = null;

                        while ((line = tr.ReadLine()) != null)
                        {
                            lineNumber++;

                            // A new Charge is created for every line, so fields from a rejected
                            // line never leak into the next one.
                            parsedCharge = new Charge();
                            var errorType = ErrorType.None;

                            string[] elements = line.Split(';');

                            // A line such as "a;b;c" splits into only three fields and is rejected
                            // with column -1, meaning no single column is at fault. Fields after
                            // the fourth are ignored.
                            if (elements.Count() < 4)
                            {
                                listOfErrors.Add(new ImportErrorProtocol(fileName, ErrorType.ColumnCountsToSmall, line, -1, currentTechnician.PersonalNumber));

                                Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinBullStockImport) +
                                               " | Datei:" + fileName + " | ZeilenNr:" + lineNumber + " | Inhalt" + ":" + line + " |");

                                result = false;

                                continue;
                            }

                            // The column numbers passed to the error protocol are 1-based: bull
                            // number 1, container 3, farm 4.
                            var isBullNumber = ValidateBullNr(elements[0].Trim(), ref parsedCharge, ref errorType);

                            if (!isBullNumber)
                            {
                                listOfErrors.Add(new ImportErrorProtocol(fileName, errorType, line, 1, currentTechnician.PersonalNumber));

                                Log.ErrorFormat("Fehler in ImportChargeHelper: | Code:" + (int)errorType + " | Datei:" + fileName +
                                               " | ZeilenNr:" + lineNumber + " | Inhalt" + ":" + line + " |");

                                result = false;
                                continue;
                            }

                            // An empty second field, as in "x;;y;z", is stored as charge number
                            // "0".
                            if (elements[1].Trim().Length > 0)
                            {
                                parsedCharge.ChargeNumber = elements[1].Trim();
                            }
                            else
                            {
                                parsedCharge.ChargeNumber = "0";
                            }

                            // The farm number in field 4 is checked before the container number in
                            // field 3. A line with both wrong therefore reports only the farm
                            // error. The variable is true when the farm number is accepted.
                            var veldNotValid = ValidateFarmNr(elements[3].Trim(), ref parsedCharge, ref errorType);

                            if (!veldNotValid)
                            {
                                listOfErrors.Add(new ImportErrorProtocol(fileName, errorType, line, 4, currentTechnician.PersonalNumber));

                                Log.ErrorFormat("Fehler in ImportChargeHelper: | Code:" + (int)errorType + " | Datei:" + fileName +
                                               " | ZeilenNr:" + lineNumber + " | Inhalt" + ":" + line + " |");

                                result = false;
                                continue;
                            }

                            var containerNrValid = ValidateContainerNr(elements[2].Trim(), ref parsedCharge, ref errorType);

                            if (!containerNrValid)
                            {
                                listOfErrors.Add(new ImportErrorProtocol(fileName, errorType, line, 3, currentTechnician.PersonalNumber));

                                Log.ErrorFormat("Fehler in ImportChargeHelper: | Code:" + (int)errorType + " | Datei:" + fileName +
                                               " | ZeilenNr:" + lineNumber + " | Inhalt" + ":" + line + " |");

                                result = false;
                                continue;
                            }

                            // Reached only when every check passed.
                            listOfCharges.Add(parsedCharge);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Any read failure aborts the whole file, and lines after the failing point are
                // not parsed.
                Log.ErrorFormat("Es ist ein Fehler beim Import der Chargen-Datei aufgetreten ex:" + e.Message);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Accepts an empty string or exactly TECHNICIAN_PERSONALNUMBER_LENGTH word characters. An
        /// empty value is stored as the container number rather than rejected.
        /// </summary>
        private bool ValidateContainerNr(string containerNr, ref Charge currentCharge, ref ErrorType errorType)
        {
            var reg = "^\\w{" + TECHNICIAN_PERSONALNUMBER_LENGTH + "}$";

            if (!Regex.IsMatch(containerNr, reg) && containerNr.Length > 0)
            {
                errorType = ErrorType.InvalidContainerInfo;

                return false;
            }
            else
            {
                currentCharge.ContainerNumber = containerNr;
            }

            return true;
        }

        /// <summary>
        /// Like the container check, an empty value passes and is stored. A non-empty value must be
        /// exactly FAMRNUMBER_LENGTH word characters.
        /// </summary>
        private bool ValidateFarmNr(string farmNr, ref Charge currentCharge, ref ErrorType errorType)
        {
            var reg = "^\\w{" + FAMRNUMBER_LENGTH + "}$";

            if (!Regex.IsMatch(farmNr, reg) && farmNr.Length > 0)
            {
                errorType = ErrorType.FarmNumberIsInvalid;

                return false;
            }else
            {
                currentCharge.FarmNumber = farmNr;
            }

            return true;
        }

        /// <summary>
        /// Unlike the other two checks, an empty value fails here, because the pattern requires
        /// exactly BULLNUMBER_LENGTH digits.
        /// </summary>
        private bool ValidateBullNr(string bullNumber, ref Charge currentCharge, ref ErrorType errorType)
        {
            var reg = "^\\d{" + BULLNUMBER_LENGTH + "}$";

            if (!Regex.IsMatch(bullNumber, reg))
            {
                errorType = ErrorType.InvalidBullNumber;

                return false;
            }else
            {
                currentCharge.BullNumber = bullNumber;
            }

            return true;
        }

        /// <summary>
        /// Runs contAct with the repository, or runs errAct with a message and skips contAct when
        /// the repository is null.
        /// </summary>
        private void GetRepositoryCharges(Action<IRepositoryCharge> contAct, Action<string> errAct)
        {
            if (_chargesRep == null)
            {
                errAct.Invoke("RepositorySettings object is not initialized!");
                return;
            }

            contAct.Invoke(_chargesRep);
        }
    }
}
