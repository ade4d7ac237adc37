namespace DorreVik.Addresses.Compatibility
{
    /// <summary>Регистр текста для поиска по каталогу.</summary>
    internal static class UnicodeTextRules
    {
        /// <summary>
        /// Fold delegates here, so changing Lower also changes house-key folding.
        /// </summary>
        internal static string Lower(string value) => LabelText.Lower(value);

        /// <summary>Форма без регистра для ключей домов; ё сворачивает вызывающий.</summary>
        internal static string Fold(string value) => Lower(value);
    }
}
