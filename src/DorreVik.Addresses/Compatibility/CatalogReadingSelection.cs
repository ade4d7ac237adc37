/*
 * Immutable record of the catalog readings found, whether they were ambiguous, and the reading
 * chosen. The input readings are copied into a read-only array, so later changes to the source do
 * not affect it.
 */
namespace DorreVik.Addresses.Compatibility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class CatalogReadingSelection
    {
        public CatalogReadingSelection(
            IEnumerable<string> foundReadings,
            bool ambiguous,
            string selectedReading)
        {
            FoundReadings = Array.AsReadOnly(foundReadings.ToArray());
            Ambiguous = ambiguous;
            SelectedReading = selectedReading;
        }

        public IReadOnlyList<string> FoundReadings { get; }

        public bool Ambiguous { get; }

        public string SelectedReading { get; }
    }
}
