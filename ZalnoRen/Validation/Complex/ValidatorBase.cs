using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;

namespace ZalnoRen.Validation.Complex
{
    /// <summary>
    /// Link of the validation chain that the ComplexValidator builds for the insemination data entry:
    /// every validator checks its part and then hands on to its NextValidator. A validator stops the chain
    /// by setting NextValidator to null (and continues it later itself, e.g. after a dialog was answered).
    /// </summary>
    public abstract class ValidatorBase : IValidator
    {
        /// <summary>
        /// This flag is never cleared here, so each instance validates only once, and a new run
        /// needs new instances.
        /// </summary>
        private bool _validated;

        #region Properties

        /// <summary>
        /// The presenter whose current values are validated and whose view shows the result.
        /// </summary>
        public IDataEntryInseminationPresenter Presenter { get; set; }

        /// <summary>
        /// The validator that runs after this one; null ends the chain.
        /// </summary>
        public IValidator NextValidator { get; set; }

        /// <summary>
        /// The validator that ran before this one; it tells what triggered the validation.
        /// </summary>
        public IValidator PreviousValidator { get; set; }

        /// <summary>
        /// Partial while a single field is edited, Full when the insemination is saved.
        /// </summary>
        public ValidationMode ValidationMode { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Validates this part and then runs the rest of the chain. Runs once: a validator that already
        /// continued the chain itself (CallNextValidator) does not run it a second time.
        /// </summary>
        public void Validate()
        {
            if (_validated)
            {
                return;
            }
            // The flag is set before DoValidation, so a chain that is continued from inside
            // DoValidation does not run this validator again.
            _validated = true;

            DoValidation();

            // Read after DoValidation, so that a validator can end the chain by setting it to
            // null.
            if (NextValidator != null)
            {
                NextValidator.Validate();
            }
        }

        /// <summary>
        /// The check of this validator.
        /// </summary>
        protected abstract void DoValidation();

        /// <summary>
        /// Reports a failed check: shows the message, sets the focus on the field, marks the validation as failed and ends the chain.
        /// </summary>
        protected void FailValidation(string message, UIControlsFocusable control)
        {
            // Presenter and ViewHelper must be set. Only the view may be null.
            Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), message);
            Presenter.DataEntryInseminationView?.SetControlFocus(control);
            Presenter.ValidationHasFailed = true;
            NextValidator = null;
        }

        #endregion
    }
}
