/*
 * Parses coordinate pairs either from one space-separated string in longitude-first order or from
 * two separate strings read with the invariant culture. CoordinateValues is an immutable holder
 * for a parsed latitude and longitude pair.
 */
using System;
using System.Globalization;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class CoordinateValues
    {
        public CoordinateValues(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class PermissiveCoordinateParser
    {
        public CoordinateValues ParseLongitudeLatitude(string value, CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException(nameof(culture));
            }

            // The first token is the longitude and the second the latitude. Dots become commas
            // before parsing with the given culture, so with a comma-decimal culture "37.6 55.7"
            // yields longitude 37.6 and latitude 55.7. A token that does not parse yields 0.
            var parts = value.Split(' ');
            double.TryParse(parts[0].Replace(".", ","), NumberStyles.Float | NumberStyles.AllowThousands, culture, out var longitude);
            double.TryParse(parts[1].Replace(".", ","), NumberStyles.Float | NumberStyles.AllowThousands, culture, out var latitude);
            return new CoordinateValues(latitude, longitude);
        }

        public bool TryReadInvariant(
            string latitude,
            string longitude,
            out double parsedLatitude,
            out double parsedLongitude)
        {
            // Both parses always run. The method returns true only if both succeed, and a failed
            // value is left as 0.
            var parsedNorth = double.TryParse(
                latitude,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out parsedLatitude);
            var parsedEast = double.TryParse(
                longitude,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out parsedLongitude);
            return parsedNorth && parsedEast;
        }
    }
}
