namespace SetTagsNS
{
    /// <summary>
    /// The parts of a reverse geocoding answer (JSON) that GetLocationFromLatLong2 reads.
    /// </summary>
    public class GoogleGeoCodeResponse
    {
        public string status { get; set; }

        public Result[] results { get; set; }

        public class Result
        {
            public string formatted_address { get; set; }
        }
    }
}
