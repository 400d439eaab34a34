/*
 * Declares a validator with links to neighbours in both directions, forming a chain.
 */
namespace ZalnoRen.Validation.Complex
{
    public interface IValidator
    {   
        IValidator NextValidator { get; set; }
        IValidator PreviousValidator { get; set; }
        void Validate();
    }
}
