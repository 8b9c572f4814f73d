// Stand-in for ExifLib (a small EXIF reader) that hands on to the served MetadataExtractor
// package. Only the members that the program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    public enum ExifTags
    {
        DateTime = ExifDirectoryBase.TagDateTime,
        DateTimeOriginal = ExifDirectoryBase.TagDateTimeOriginal,
        GPSLatitudeRef = GpsDirectory.TagLatitudeRef,
        GPSLatitude = GpsDirectory.TagLatitude,
        GPSLongitudeRef = GpsDirectory.TagLongitudeRef,
        GPSLongitude = GpsDirectory.TagLongitude,
    }

    public class ExifReader : IDisposable
    {
        private readonly IReadOnlyList<Directory> directories;

        public ExifReader(string fileName)
        {
            directories = ImageMetadataReader.ReadMetadata(fileName);
        }

        // The tag's value as T (DateTime, string or double[] of rationals); false when absent.
        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            result = default(T);
            bool gps = tag.ToString().StartsWith("GPS");
            Directory dir = gps
                ? directories.OfType<GpsDirectory>().FirstOrDefault(d => d.ContainsTag((int)tag))
                : (Directory)directories.OfType<ExifSubIfdDirectory>().FirstOrDefault(d => d.ContainsTag((int)tag))
                  ?? directories.OfType<ExifIfd0Directory>().FirstOrDefault(d => d.ContainsTag((int)tag));
            if (dir == null) return false;
            object value;
            if (typeof(T) == typeof(DateTime))
            {
                DateTime dt;
                if (!dir.TryGetDateTime((int)tag, out dt)) return false;
                value = dt;
            }
            else if (typeof(T) == typeof(double[]))
            {
                Rational[] r = dir.GetRationalArray((int)tag);
                if (r == null) return false;
                value = r.Select(x => x.ToDouble()).ToArray();
            }
            else value = dir.GetString((int)tag);
            result = (T)value;
            return true;
        }

        public void Dispose() { }
    }
}
