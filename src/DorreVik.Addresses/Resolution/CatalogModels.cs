namespace DorreVik.Addresses.Resolution
{
    /// <summary>Итог обращения к каталогу.</summary>
    public enum CatalogStatus
    {
        /// <summary>
        /// Listed first, so a default CatalogStatus reads as Unknown.
        /// </summary>
        Unknown,
        Found,
        NotFound,
    }

    /// <summary>Точность найденной точки.</summary>
    public enum GeocodeAccuracy
    {
        Unknown,
        House,
        Street,
        Locality,
        City,
        Region,
    }
}
