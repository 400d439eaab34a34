/*
 * Presenter contract for the service entry form, sharing the date, farm, process and animal
 * callbacks of the insemination presenter. Services and reasons are chosen by codeset id, OnSave
 * takes one optional flag that defaults to false, and RunningProcessChanged carries a
 * ProcessRunning value.
 */
using System;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.MVP.DataEntry.DataEntryService
{
    public interface IDataEntryServicePresenter
    {
        void OnDateSelected(DateTime date);
        void OnSearchFarm();
        void OnRegionOfFarmChanged();
        void SearchFarmByNumberAndRegion();
        void OnStartProcess();
        void OnStopProcess();
        void OnProcessChanged();
        void OnSearchAnimal();
        void OnShowAnimalsInspection();
        void SearchAnimalByFivePositionsEarNumber();
        void OnServiceSelected(int codesetId);
        void OnReasonSelected(int codesetId);
        void OnAmountSelected();
        void OnTimeSelected();
        void OnSave(bool biologicalPlusibilityValidationsWereExecuted = false);
        void OnReset();
        void SwitchToInsemination();
        event Action<ProcessRunning> RunningProcessChanged;
        void CheckDateTime();
    }
}
