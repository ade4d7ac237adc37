/*
 * Holds immutable results of geocoding and time-zone lookups. These are a validated coordinate,
 * candidates that pair a point with an accuracy and optional source details and address, and
 * result objects. Each result object copies its candidate list and keeps it with a catalog status
 * and a source.
 */
using System;
using System.Collections.Generic;
using DorreVik.Addresses.Model;
using DorreVik.Addresses.Resolution;

namespace DorreVik.Addresses.Geography
{
    public sealed class GeoPoint
    {
        public GeoPoint(double latitude, double longitude)
        {
            // Both bounds are inclusive, so -90, 90, -180 and 180 are accepted. NaN must be tested
            // separately because both range comparisons are false for it.
            if (double.IsNaN(latitude) || double.IsInfinity(latitude) ||
                latitude < -90 || latitude > 90)
                throw new ArgumentOutOfRangeException("latitude");
            if (double.IsNaN(longitude) || double.IsInfinity(longitude) ||
                longitude < -180 || longitude > 180)
                throw new ArgumentOutOfRangeException("longitude");

            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class GeocodeCandidate
    {
        public GeocodeCandidate(
            GeoPoint point,
            GeocodeAccuracy accuracy,
            string sourceQuality = null,
            RussianAddress address = null,
            string sourceKind = null)
        {
            // Only the point is required; quality, address and kind may be null.
            Point = point ?? throw new ArgumentNullException("point");
            Accuracy = accuracy;
            SourceQuality = sourceQuality;
            Address = address;
            SourceKind = sourceKind;
        }

        public GeoPoint Point { get; }
        public GeocodeAccuracy Accuracy { get; }
        public string SourceQuality { get; }
        public string SourceKind { get; }
        public RussianAddress Address { get; }
    }

    public sealed class GeocodeResult
    {
        public GeocodeResult(
            CatalogStatus status,
            IEnumerable<GeocodeCandidate> candidates,
            string source,
            DateTimeOffset observedAt)
        {
            Status = status;
            // The candidates are copied into a new list before wrapping, so later changes to the
            // caller's collection do not reach this result. Null candidates or a null source
            // throws.
            Candidates = new List<GeocodeCandidate>(
                candidates ?? throw new ArgumentNullException("candidates")).AsReadOnly();
            Source = source ?? throw new ArgumentNullException("source");
            ObservedAt = observedAt;
        }

        public CatalogStatus Status { get; }
        public IReadOnlyList<GeocodeCandidate> Candidates { get; }
        public string Source { get; }
        public DateTimeOffset ObservedAt { get; }
    }

    public sealed class TimeZoneCandidate
    {
        public TimeZoneCandidate(string zoneId, DateTimeOffset at, TimeSpan offset)
        {
            // A null, empty or whitespace zone identifier is rejected; the offset is not checked
            // against the zone.
            if (string.IsNullOrWhiteSpace(zoneId))
                throw new ArgumentException("Зона не указана.", "zoneId");
            ZoneId = zoneId;
            At = at;
            Offset = offset;
        }

        public string ZoneId { get; }
        public DateTimeOffset At { get; }
        public TimeSpan Offset { get; }
    }

    public sealed class TimeZoneResult
    {
        public TimeZoneResult(
            CatalogStatus status,
            IEnumerable<TimeZoneCandidate> candidates,
            string source)
        {
            Status = status;
            // Candidates are copied as in GeocodeResult, and a null sequence makes the List
            // constructor throw ArgumentNullException. The source is not checked and may be null.
            Candidates = new List<TimeZoneCandidate>(candidates).AsReadOnly();
            Source = source;
        }

        public CatalogStatus Status { get; }
        public IReadOnlyList<TimeZoneCandidate> Candidates { get; }
        public string Source { get; }
    }
}
