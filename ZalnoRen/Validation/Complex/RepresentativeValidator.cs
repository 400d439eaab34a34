/*
 * Validates the current representative of the insemination entry, the counterpart of the
 * representation type check. The current user may not be his own representative: that choice is
 * cleared on the presenter and in the view, and it fails in every validation mode. A
 * representative without a type, or a type without a representative, fails only in full mode.
 */
using System;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;

namespace ZalnoRen.Validation.Complex
{
    /// <summary>
    /// Checks the representative (Vertreter): nobody represents himself, and a representative needs a representation type.
    /// </summary>
    public class RepresentativeValidator : ValidatorBase
    {
        public RepresentativeValidator(IValidatorHelper validatorHelper)
        {
        }

        protected override void DoValidation()
        {
            var representative = Presenter.CurrentRepresentative;

            if (representative == null)
            {
                if (Presenter.CurrentRepresentativeType != null && ValidationMode == ValidationMode.Full)
                {
                    FailValidation(R.GetString(Resource.String.MessageNoRepresentative), UIControlsFocusable.REPRESENTATIVENUMBER);
                    return;
                }
                Console.WriteLine("RepresentativeValidation Done -> no representative");
                return;
            }

            // The comparison uses the personal number and happens only when a current user is set.
            if (Presenter.CurrentUser != null && representative.PersonalNumber == Presenter.CurrentUser.PersonalNumber)
            {
                // The representative is removed before failing, so the rejected value does not
                // remain selected.
                Presenter.CurrentRepresentative = null;
                if (Presenter.DataEntryInseminationView != null)
                {
                    Presenter.DataEntryInseminationView.RepresentativeName = string.Empty;
                    Presenter.DataEntryInseminationView.RepresentativeNumber = string.Empty;
                }
                FailValidation(R.GetString(Resource.String.InvalidRepresentative), UIControlsFocusable.REPRESENTATIVENUMBER);
                return;
            }

            if (Presenter.CurrentRepresentativeType == null && ValidationMode == ValidationMode.Full)
            {
                FailValidation(R.GetString(Resource.String.MessageNoRepresentation), UIControlsFocusable.REPRESENTATIONTYPE);
                return;
            }
            Console.WriteLine("RepresentativeValidation Done");
        }
    }
}
