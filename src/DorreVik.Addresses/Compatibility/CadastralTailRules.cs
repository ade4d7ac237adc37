/*
 * Splits a cadastral number into its quarter and numeric tail, and joins them back together.
 */
namespace DorreVik.Addresses.Compatibility
{
    using System.Linq;

    public sealed class CadastralTailRules
    {
        public bool TryParse(string cadastralNumber, out string quarter, out long tail)
        {
            quarter = "";
            tail = 0L;

            if (cadastralNumber == null)
            {
                return false;
            }

            var parts = DorreVik.Addresses.Parsing.CadastralComponents.Read(cadastralNumber.Trim());
            // Requires exactly four components and an all-ASCII-digit tail that fits in a long. On
            // failure, quarter stays "" and tail stays 0.
            if (parts.Count != 4 || parts[3].Length == 0
                || !parts[3].All(ch => ch >= '0' && ch <= '9')
                || !long.TryParse(parts[3], out tail))
            {
                return false;
            }

            quarter = parts.Prefix(3);
            return true;
        }

        public string Format(string quarter, long tail)
        {
            // Leading zeros are lost: "…:007" parses to 7 and is formatted back as "…:7".
            return quarter + ":" + tail.ToString();
        }
    }
}
