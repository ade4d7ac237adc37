/*
 * Builds comparison forms of free-text addresses and detects duplicates by identity or by text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DorreVik.Addresses.Compatibility;

namespace DorreVik.Addresses.Normalization;

public sealed class AddressTextNormalizer
{
    public string CreateLooseKey(string? address)
    {
        // Only ASCII spaces split words here, so tabs and newlines stay inside words; ё becomes е.
        string value = (address ?? string.Empty).ToLowerInvariant().Replace('ё', 'е').Trim();
        return string.Join(" ", value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
    }

    public HashSet<string> NormalizeAddressSet(IEnumerable<string?> addresses)
    {
        var result = new HashSet<string>();
        foreach (string? address in addresses)
        {
            if (TextChecks.IsBlank(address))
            {
                continue;
            }

            // Unlike CreateLooseKey, any whitespace separates words here and ё is kept; "
            // Ул\tЛенина " becomes "ул ленина".
            string value = string.Join(" ", address!.Trim().ToLowerInvariant().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
            if (value.Length > 0)
            {
                result.Add(value);
            }
        }

        return result;
    }

    public bool ContainsDuplicate<T>(IEnumerable<T> existing, string? identity, string fullText, Func<T, string?> getIdentity, Func<T, string?> getText)
    {
        string text = fullText.Trim();
        // When an identity is given, only identities are compared, case-insensitively, and the
        // text is ignored. Without one, trimmed texts are compared case-insensitively.
        return string.IsNullOrWhiteSpace(identity)
            ? existing.Any(item => string.Equals(getText(item)?.Trim(), text, StringComparison.OrdinalIgnoreCase))
            : existing.Any(item => string.Equals(getIdentity(item), identity, StringComparison.OrdinalIgnoreCase));
    }
}
