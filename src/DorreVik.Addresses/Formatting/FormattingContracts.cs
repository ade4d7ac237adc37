using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Formatting
{
    /// <summary>
    /// Способ форматирования адреса одного профиля.
    /// </summary>
    internal interface IFormattingStrategy
    {
        /// <summary>
        /// When called through FormattingProfile.Format, address and options are already checked
        /// for null.
        /// </summary>
        string Format(RussianAddress address, AddressFormatOptions options);
    }

    /// <summary>
    /// Вид разметки адреса.
    /// </summary>
    internal enum AddressLabelStyle
    {
        Inverted,
        /// <summary>
        /// Same as Inverted, but the house is always labelled "дом" instead of its own type.
        /// </summary>
        InvertedDefaultType,
        HouseParts,
        Street,
    }
}
