using System;
using System.IO;

namespace ElbeNor.Model
{
    /// <summary>
    /// One form saved from an inspection: its file, address, report type and when.
    /// </summary>
    public class HistoryItem : IComparable<HistoryItem>
    {
        public HistoryItem()
        {
        }

        public HistoryItem(string filePath, string address, string reportType)
        {
            FilePath = filePath;
            Address = address;
            ReportType = reportType;
            Date = DateTime.Now;
        }

        public string FilePath { get; set; }
        public string Address { get; set; }
        public string ReportType { get; set; }
        public DateTime Date { get; set; }

        public string Directory
        {
            get { return Path.GetDirectoryName(FilePath); }
        }

        /// <summary>Two entries are the same form file.</summary>
        public override bool Equals(object obj)
        {
            HistoryItem other = obj as HistoryItem;
            return other != null && string.Equals(FilePath, other.FilePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Entries order by when they were saved.</summary>
        public int CompareTo(HistoryItem other)
        {
            return other == null ? 1 : Date.CompareTo(other.Date);
        }

        public override int GetHashCode()
        {
            return (FilePath ?? string.Empty).ToLowerInvariant().GetHashCode();
        }
    }
}
