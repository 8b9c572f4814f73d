using System;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Global
{
    /// <summary>
    /// Reads the text of a Word, Excel or PowerPoint document (Open XML formats).
    /// </summary>
    public class OfficeDoc
    {
        private OpenXmlPackage doc;

        public void Open(string sFile)
        {
            switch (System.IO.Path.GetExtension(sFile).ToLower().PadRight(4).Substring(0, 4))
            {
                case ".xls": doc = SpreadsheetDocument.Open(sFile, false); break;
                case ".ppt": doc = PresentationDocument.Open(sFile, false); break;
                default: doc = WordprocessingDocument.Open(sFile, false); break;
            }
        }

        /// <summary>The document's text, one paragraph, cell or slide text a line.</summary>
        public string GetContent()
        {
            StringBuilder sb = new StringBuilder();
            if (doc is WordprocessingDocument w)
                Lines(sb, w.MainDocumentPart.Document, "p");
            else if (doc is SpreadsheetDocument s)
            {
                if (s.WorkbookPart.SharedStringTablePart != null) Lines(sb, s.WorkbookPart.SharedStringTablePart.SharedStringTable, "si");
                foreach (WorksheetPart ws in s.WorkbookPart.WorksheetParts)
                    foreach (OpenXmlElement c in ws.Worksheet.Descendants().Where(e => e.LocalName == "c" && e.GetAttributes().All(a => a.LocalName != "t" || a.Value != "s")))
                        if (c.InnerText != "") sb.AppendLine(c.InnerText);
            }
            else if (doc is PresentationDocument p)
                foreach (SlidePart slide in p.PresentationPart.SlideParts)
                    Lines(sb, slide.Slide, "p");
            return sb.ToString();
        }

        private static void Lines(StringBuilder sb, OpenXmlElement root, string localName)
        {
            foreach (OpenXmlElement e in root.Descendants().Where(e => e.LocalName == localName))
                sb.AppendLine(e.InnerText);
        }

        public void Close()
        {
            doc?.Dispose();
            doc = null;
        }
    }
}
