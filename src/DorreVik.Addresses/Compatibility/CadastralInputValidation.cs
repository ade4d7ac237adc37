/*
 * Immutable outcome of CadastralInputValidator.Validate. The factories keep the message null on
 * success and the value null on failure. Valid(null) marks accepted empty or dash input.
 */
namespace DorreVik.Addresses.Compatibility
{
    public sealed class CadastralInputValidation
    {
        public CadastralInputValidation(bool isValid, string errorMessage, string normalizedValue)
        {
            IsValid = isValid;
            ErrorMessage = errorMessage;
            NormalizedValue = normalizedValue;
        }

        public bool IsValid { get; }

        public string ErrorMessage { get; }

        public string NormalizedValue { get; }

        public static CadastralInputValidation Valid(string value)
        {
            return new CadastralInputValidation(true, null, value);
        }

        public static CadastralInputValidation Invalid(string message)
        {
            return new CadastralInputValidation(false, message, null);
        }
    }
}
