/*
 * Reads and writes application settings through the settings repository, each addressed by a fixed
 * description key. It interprets their string values as a program-type role, sequence counters, a
 * last-interaction time and data-transfer switches. Users are resolved from personal numbers
 * stored in settings, using a new users repository for each call. Several getters fall back to an
 * empty string, −1 or a default when a setting is missing, while the update methods and the
 * remaining getters expect the setting to exist.
 */
using log4net;
using ZalnoRen.Database.RepositoriesSQLite;
using System;
using System.Collections.Generic;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;


namespace ZalnoRen.Helper
{
	public class SettingsHelper : ISettingsHelper
	{
		RepositorySettingsSqlite _settingsRep = new RepositorySettingsSqlite();
		ILog _logger = LogManager.GetLogger("SettingsHelper");

		public SettingsHelper() { }

		public TableSortingMode GetListSortingTypeForViewDefinition(ViewDefinitions viewDefinition)
		{
			return _settingsRep.GetListSortingtypeForViewdefinition(viewDefinition);
		}

		/// <summary>
		/// Stores the view's sort column and ascending flag as strings in a setting grouped under
		/// the view name. It updates the first existing setting of that group or inserts a new one.
		/// A null mode returns false without touching storage.
		/// </summary>
		public bool SaveListSortingType(TableSortingMode sortingType)
		{
			bool result = false;
			if (sortingType != null)
			{
				Setting tmpSortSetting = new Setting(sortingType.ViewDefinition.ToString(), sortingType.NumberOfColumn.ToString(), sortingType.AcsColumn.ToString());
				List<Setting> existingSetting = _settingsRep.GetSettingsWithGroup(sortingType.ViewDefinition.ToString());
				if (existingSetting != null && existingSetting.Count > 0)
				{
					tmpSortSetting.Id = existingSetting[0].Id;
					result = _settingsRep.UpdateSortSetting(tmpSortSetting);
				}
				else
				{
					result = _settingsRep.SaveNewSetting(tmpSortSetting);
				}
			}
			return result;
		}

		/// <summary>
		/// Copies the origin region into the current region and the origin regular user's personal
		/// number into the current technician. Without such a user, the current technician becomes
		/// an empty string. Both settings must exist.
		/// </summary>
		public void UpdateLoginSettings()
		{
			Setting currentRegionSetting = _settingsRep.GetSettingWithDescription("EINSTELL_REGION_CURRENT");
			currentRegionSetting.Value = GetOriginRegion();
			_settingsRep.UpdateCurrentSetting(currentRegionSetting);
			_logger.InfoFormat("update current region to:" + currentRegionSetting.Value);

			Setting currentUserSetting = _settingsRep.GetSettingWithDescription("EINSTELL_TECHNIKER_CURRENT");
			User currentUser = GetOriginRegularUser();
			currentUserSetting.Value = currentUser != null ? currentUser.PersonalNumber : "";
			_settingsRep.UpdateCurrentSetting(currentUserSetting);
			_logger.InfoFormat("update current user to:" + currentUserSetting.Value);
		}

		public string GetCurrentRegion()
		{
			String result = "";
			// A missing setting yields an empty region.
			Setting currentRegionSetting = _settingsRep.GetSettingWithDescription("EINSTELL_REGION_CURRENT");
			if (currentRegionSetting != null) {
				result = currentRegionSetting.Value;
			}
			_logger.InfoFormat("Current Region:" + result);
			return result;
		}

		public string GetOriginRegion()
		{
			String result = "";
			Setting currentRegionSetting = _settingsRep.GetSettingWithDescription("EINSTELL_REGION");
			if (currentRegionSetting != null) {
				result = currentRegionSetting.Value;
			}
			_logger.InfoFormat("Origin Region:" + result);
			return result;
		}

		public User GetCurrentUser()
		{
			RepositoryUsersSqlite userRep = new RepositoryUsersSqlite();
			return userRep.GetUserFromCurrentSession();
		}

		public User GetOriginRegularUser()
		{
			RepositoryUsersSqlite userRep = new RepositoryUsersSqlite();
			return userRep.GetCurrentUserFromOriginRegularSettings();
		}

		/// <summary>
		/// Maps the program-type setting to a role by comparing its value with the values of the
		/// three program-type codesets.
		/// </summary>
		public UserRole GetRoleForCurrentUserSession()
		{
			RepositoryCodesetsSqlite codesetRep = new RepositoryCodesetsSqlite();
			// EBB is kept when the value matches none of the codesets, and when the setting is
			// missing while all three codesets exist.
			UserRole result = UserRole.PROGRAMMART_EBB;
			Codeset progTechn = codesetRep.GetCodesetWithName(UserRole.PROGRAMMART_TECHNIKER.ToString());
			Codeset progTierarzt = codesetRep.GetCodesetWithName(UserRole.PROGRAMMART_TIERARZT.ToString());
			Codeset progEbb = codesetRep.GetCodesetWithName(UserRole.PROGRAMMART_EBB.ToString());
			Setting progArt = _settingsRep.GetSettingWithDescription("EINSTELL_PROGRAMMART");

			if (progArt != null && progTechn != null && progTierarzt != null)
			{
				if (progArt.Value == progTechn.Value)
				{
					result = UserRole.PROGRAMMART_TECHNIKER;
				}
				else if (progArt.Value == progTierarzt.Value)
				{
					result = UserRole.PROGRAMMART_TIERARZT;
				}
				else if (progArt.Value == progEbb.Value)
				{
					result = UserRole.PROGRAMMART_EBB;
				}
			}
			else
			{
				// Any missing program-type codeset gives NONE.
				if (progTierarzt == null || progTechn == null || progEbb == null)
				{
					_logger.InfoFormat("Die Codesets für ProgrammArt fehlen");
					return UserRole.NONE;
				}
				else if (progArt == null)
				{
					_logger.InfoFormat("Die Einstellung für ProgrammArt fehlt, die Einstellung PROGRAMMART_TECHNIKER wird als default gesetzt");
				}
			}
			return result;
		}

		/// <summary>
		/// Null when either the setting or the user with its personal number is missing.
		/// </summary>
		public User GetRegularTechnician()
		{
			RepositoryUsersSqlite userRep = new RepositoryUsersSqlite();
			User regularUser = null;
			Setting regularTechnicianSetting = _settingsRep.GetSettingWithDescription("EINSTELL_STAMMTECHNIKER"); 
			if (regularTechnicianSetting != null)
			{
				regularUser = userRep.GetUserWithPersonalNumber(regularTechnicianSetting.Value);
				if (regularUser != null)
				{
					_logger.InfoFormat("GetRegularTechnician():" + regularUser.PersonalNumber);
				}
			}
			return regularUser;
		}

		public string GetCurrentNumberOfEmployee()
		{
			String result = "";
			Setting employeeNumSetting = _settingsRep.GetSettingWithDescription("EINSTELL_MITARBEITERNR");
			if (employeeNumSetting != null)
			{
				result = employeeNumSetting.Value;
			}
			return result;
		}

		/// <summary>
		/// Returns −1 when the setting is missing. A value that cannot be parsed gives 0, because
		/// TryParse sets its out argument to 0 on failure.
		/// </summary>
		public int GetCurrentSequenceNumber()
		{
			int result = -1;
			Setting currentSequenceNumberSetting = _settingsRep.GetSettingWithDescription("EINSTELL_LFDBELEG");
			if (currentSequenceNumberSetting != null)
			{
				int.TryParse(currentSequenceNumberSetting.Value.ToString(), out result);
			}

			_logger.InfoFormat("Aktuelle Dataset(Besamungen/Dienstleistungen):" + result + "(zusstand aus der Datenbank).");
			return result;
		}

		/// <summary>
		/// The setting must exist. Returns the repository's success flag and logs either outcome.
		/// </summary>
		public bool UpdateSequenceNumberOfMovements(int newSequenceNumber)
		{
			Setting currentSequenceNumberSetting = _settingsRep.GetSettingWithDescription("EINSTELL_LFDBELEG");
			currentSequenceNumberSetting.Value = newSequenceNumber.ToString();
			bool wasSuccessful = _settingsRep.UpdateCurrentSetting(currentSequenceNumberSetting);
			if (wasSuccessful)
			{
				_logger.InfoFormat("Dataset:" + newSequenceNumber + ":Die Datensatznummer wurde erfolgreich aktualisiert.");
				return wasSuccessful;
			}
			_logger.InfoFormat("Dataset:" + newSequenceNumber + ":Beim Aktualisieren der Datensatznummer ist ein Fehler aufgetreten!");
			return wasSuccessful;
		}

		public bool UpdateSequenceNumberOfBaseServices(string newSequenceNumber)
		{
			Setting currentBaseserviceSequenceNumberSetting = _settingsRep.GetSettingWithDescription("EINSTELL_LFDDATENSATZ");
			currentBaseserviceSequenceNumberSetting.Value = newSequenceNumber.ToString();
			return _settingsRep.UpdateCurrentSetting(currentBaseserviceSequenceNumberSetting);
		}

		/// <summary>
		/// Hands back the raw setting through NumberOfLastProcess. When that value has exactly ten
		/// characters whose last five parse as a number, the number is returned through
		/// sequenceNumberOfLastProcess, so "1234500042" gives 42. Otherwise that argument keeps the
		/// caller's value, and a missing setting leaves both arguments unchanged.
		/// </summary>
		public void GetSequenceNumberOfLastProcess(ref string NumberOfLastProcess, ref int sequenceNumberOfLastProcess)
		{
			int tempSequenzeNumberOfLastProcess = 0;
			Setting sequenceNumberOfLastProcessSetting = _settingsRep.GetSettingWithDescription("EINSTELL_VORGANG_NR");
			if (sequenceNumberOfLastProcessSetting != null)
			{
				NumberOfLastProcess = sequenceNumberOfLastProcessSetting.Value.ToString();
				if (sequenceNumberOfLastProcessSetting.Value.ToString().Length == 10)
				{
					if (int.TryParse(sequenceNumberOfLastProcessSetting.Value.ToString().Substring(5, 5), out tempSequenzeNumberOfLastProcess))
					{
						sequenceNumberOfLastProcess = tempSequenzeNumberOfLastProcess;
						return;
					}
				}
				else
				{
					tempSequenzeNumberOfLastProcess = 0;
				}
			}
		}

		public void UpdateSequencenumberOfProcess(string newSequenceNumber)
		{
			Setting sequenceNumberOfLastProcessSetting = _settingsRep.GetSettingWithDescription("EINSTELL_VORGANG_NR");
			sequenceNumberOfLastProcessSetting.Value = newSequenceNumber.ToString();
			_settingsRep.UpdateCurrentSetting(sequenceNumberOfLastProcessSetting);
		}

		/// <summary>
		/// Returns the stored base-service sequence only when it is exactly eight characters long,
		/// otherwise an empty string. The setting must exist.
		/// </summary>
		public string GetDatasetOfLastInsemination()
		{
			string result = "";
			result = _settingsRep.GetSettingWithDescription("EINSTELL_LFDDATENSATZ").Value.ToString();
			if (result.Length == 8)
			{
				return result;
			}
			else
			{
				return string.Empty;
			}
		}

		public List<Setting> GetDatatransferSettings()
		{
			return _settingsRep.GetSettingsWithGroup("DATATRANSFER");
		}

		/// <summary>
		/// Writes only when the minute-precision time differs from the stored one, so repeated
		/// touches within the same minute cause no write.
		/// </summary>
		public void UpdateLastTouchAction()
		{
			string currentTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
			Setting lastInteractionSetting = _settingsRep.GetSettingWithDescription("LAST_INTERACTION_TIME");

			if (lastInteractionSetting != null && lastInteractionSetting.Value != currentTime)
			{
				lastInteractionSetting.Value = currentTime;
				_settingsRep.UpdateCurrentSetting(lastInteractionSetting);
			}
		}

		/// <summary>
		/// An empty stored value returns the current time. An unparsable one returns
		/// DateTime.MinValue, which TryParse sets on failure.
		/// </summary>
		public DateTime GetLastTouchAction()
		{
			DateTime result = DateTime.MinValue;
			Setting lastInteractionSetting = _settingsRep.GetSettingWithDescription("LAST_INTERACTION_TIME");

			if (lastInteractionSetting.Value.Length == 0)
			{
				result = DateTime.Now;
			}
			else
			{
				DateTime.TryParse(lastInteractionSetting.Value, out result);
			}
			return result;
		}

		/// <summary>
		/// An unparsable value returns 0 from TryParse, not the initial −1.
		/// </summary>
		public int GetDatatransferCounter()
		{
			int counter = -1;
			int.TryParse(_settingsRep.GetSettingWithDescription("DATATRANSFER_COUNTER").Value.ToString(), out counter);
			return counter;
		}

		public void UpdateDatatransferCounter(int counter)
		{
			Setting dataTransferCounterSetting = _settingsRep.GetSettingWithDescription("DATATRANSFER_COUNTER");
			dataTransferCounterSetting.Value = counter.ToString();
			_settingsRep.UpdateCurrentSetting(dataTransferCounterSetting);
		}

		/// <summary>
		/// A value of 0 and any unparsable text, for which TryParse yields 0, mean inactive; every
		/// other number means active.
		/// </summary>
		public bool IsAutomaticDatatransferActive()
		{
			int value = -1;
			int.TryParse(_settingsRep.GetSettingWithDescription("DATATRANSFER_ACTIVE").Value.ToString(), out value);
			if (value == 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Writes "1" or "0", the values IsAutomaticDatatransferActive reads back.
		/// </summary>
		public void ResetAutomaticDatatransfer(bool setActive)
		{
			Setting dataTransferActiveSetting = _settingsRep.GetSettingWithDescription("DATATRANSFER_ACTIVE");
			if (setActive)
			{
				dataTransferActiveSetting.Value = "1";
			}
			else
			{
				dataTransferActiveSetting.Value = "0";
			}
			_settingsRep.UpdateCurrentSetting(dataTransferActiveSetting);
		}

		/// <summary>
		/// Returns the setting itself rather than a parsed time, leaving interpretation to the
		/// caller.
		/// </summary>
		public Setting DatatransferStartTime()
		{
			return _settingsRep.GetSettingWithDescription("DATATRANSFER_TIME");
		}
	}
}
