using System;

namespace Global
{
    /// <summary>
    /// An entry of the recent-query list: the query text and when it was run.
    /// </summary>
    public class QueryItem
    {
        public QueryItem(string item, DateTime itemDate)
        {
            Item = item;
            ItemDate = itemDate;
        }

        public string Item { get; set; }
        public DateTime ItemDate { get; set; }
    }
}
