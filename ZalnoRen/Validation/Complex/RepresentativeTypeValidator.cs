/*
 * Validates the representation type against the representative and mirrors the chosen type in the
 * insemination entry view. Without a type, the view's selection is cleared. With a type, the view
 * receives its numeric codeset value, and a missing representative fails only in full validation
 * mode; otherwise focus moves to the representative number field.
 */
using System;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;

namespace ZalnoRen.Validation.Complex
{
    /// <summary>
    /// Checks the representation type (Vertretungsart): a representation needs both the type and the representative.
    /// </summary>
    public class RepresentativeTypeValidator : ValidatorBase
    {
        private IValidatorHelper _validatorHelper;

        public RepresentativeTypeValidator(IValidatorHelper validatorHelper)
        {
            _validatorHelper = validatorHelper;
        }

        protected override void DoValidation()
        {
            var view = Presenter.DataEntryInseminationView;

            if (Presenter.CurrentRepresentativeType == null)
            {
                if (view != null)
                {
                    // Setting -1 clears the selection in the view.
                    view.RepresentationType = -1;
                }
                // Vertreter ohne Vertretungsart wird erst beim Speichern abgelehnt
                if (Presenter.CurrentRepresentative != null && ValidationMode == ValidationMode.Full)
                {
                    FailValidation(R.GetString(Resource.String.MessageNoRepresentation), UIControlsFocusable.REPRESENTATIONTYPE);
                    return;
                }
            }
            else
            {
                if (view != null)
                {
                    view.RepresentationType = _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentRepresentativeType.Value);
                }
                if (Presenter.CurrentRepresentative == null)
                {
                    if (ValidationMode == ValidationMode.Full)
                    {
                        FailValidation(R.GetString(Resource.String.MessageNoRepresentative), UIControlsFocusable.REPRESENTATIVENUMBER);
                        return;
                    }
                    // Outside full mode a missing representative is not an error, and the user is
                    // guided to the field instead.
                    view?.SetControlFocus(UIControlsFocusable.REPRESENTATIVENUMBER);
                }
            }
            Console.WriteLine("RepresentativeTypeValidation Done");
        }
    }
}
