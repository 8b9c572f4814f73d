// Reverse geocoding of the local stand-in service: answers the geocode XML request
// (latlng=<lat>,<long>) with the nearest place of places.tsv within 250 km, as
// GeocodeResponse/status and result/formatted_address + address_component (locality, region,
// country), the format the program parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace WebServices
{
    public static class Geocoder
    {
        private const double MaxDistanceKm = 250;
        private static readonly List<string[]> Places = LoadPlaces();

        private static List<string[]> LoadPlaces()
        {
            using (StreamReader sr = new StreamReader(typeof(Geocoder).Assembly.GetManifestResourceStream("places.tsv")))
                return sr.ReadToEnd().Split('\n').Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.TrimEnd('\r').Split('\t')).ToList();
        }

        public static string Reverse(string latlng)
        {
            string[] parts = (latlng ?? "").Split(',');
            double lat, lng;
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) ||
                !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng) || Math.Abs(lat) > 90 || Math.Abs(lng) > 180)
                return Response("INVALID_REQUEST", null);
            string[] nearest = Places.OrderBy(p => DistanceKm(lat, lng, Coord(p[5]), Coord(p[6]))).First();
            if (DistanceKm(lat, lng, Coord(nearest[5]), Coord(nearest[6])) > MaxDistanceKm) return Response("ZERO_RESULTS", null);
            return Response("OK", nearest);
        }

        private static double Coord(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>Great-circle distance (haversine).</summary>
        private static double DistanceKm(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180;
            double a = Math.Pow(Math.Sin((lat2 - lat1) * rad / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin((lng2 - lng1) * rad / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Sqrt(a));
        }

        private static string Response(string status, string[] place)
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<GeocodeResponse>\n <status>" + status + "</status>\n");
            if (place != null)
            {
                string address = (place[0] == place[1] ? place[0] : place[0] + " " + place[2]) + ", " + place[3];
                sb.Append(" <result>\n  <type>locality</type>\n  <formatted_address>" + SecurityElement.Escape(address) + "</formatted_address>\n");
                sb.Append(Component(place[0], place[0], "locality"));
                sb.Append(Component(place[1], place[2], "administrative_area_level_1"));
                sb.Append(Component(place[3], place[4], "country"));
                sb.Append(" </result>\n");
            }
            return sb.Append("</GeocodeResponse>\n").ToString();
        }

        private static string Component(string longName, string shortName, string type)
        {
            return "  <address_component>\n   <long_name>" + SecurityElement.Escape(longName) + "</long_name>\n   <short_name>" +
                SecurityElement.Escape(shortName) + "</short_name>\n   <type>" + type + "</type>\n  </address_component>\n";
        }
    }
}
