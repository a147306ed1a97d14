/*
 * Writes an event's results as an IOF XML 3.0 ResultList and as a PDF with the same facts as text:
 * the event's name, date and organiser, and a class result per course. The program holds no
 * runners or punches, so there are no person results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using dalnoRio.Model;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace dalnoRio.Export
{
    public static class ResultsExport
    {
        private static readonly XNamespace Iof = "http://www.orienteering.org/datastandard/3.0";

        /// <summary>
        /// The static constructor runs before the first call to IofXml or Pdf, so this font setting
        /// is in place before any XFont is made and PdfSharp can resolve "Arial" from the fonts
        /// installed under Windows.
        /// </summary>
        static ResultsExport()
        {
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }

        /// <summary>
        /// createTime is local time in the sortable "s" form, yyyy-MM-ddTHH:mm:ss, with no offset.
        /// Each course becomes one ClassResult whose Class and Course both carry the course name,
        /// and the Course also carries its Id. A null Organizer is written as an empty Name
        /// element.
        /// </summary>
        public static void IofXml(Event ev, string fileName)
        {
            new XDocument(
                new XElement(Iof + "ResultList",
                    new XAttribute("iofVersion", "3.0"),
                    new XAttribute("createTime", DateTime.Now.ToString("s")),
                    new XAttribute("creator", "dalnoRio"),
                    new XElement(Iof + "Event",
                        new XElement(Iof + "Name", ev.EventName),
                        new XElement(Iof + "StartTime", new XElement(Iof + "Date", ev.EventDate.ToString("yyyy-MM-dd"))),
                        new XElement(Iof + "Organiser", new XElement(Iof + "Name", ev.Organizer ?? ""))),
                    courses(ev).Select(c => new XElement(Iof + "ClassResult",
                        new XElement(Iof + "Class", new XElement(Iof + "Name", c.Name)),
                        new XElement(Iof + "Course", new XElement(Iof + "Id", c.Id), new XElement(Iof + "Name", c.Name))))))
                .Save(fileName);
        }

        public static void Pdf(Event ev, string fileName)
        {
            // The text starts with three header lines and a blank separator, then one line per
            // course. A null Organizer gives "Organiser: " because string concatenation treats
            // null as empty.
            var lines = new[] { "Results: " + ev.EventName, "Date: " + ev.EventDate.ToString("yyyy-MM-dd"), "Organiser: " + ev.Organizer, "" }
                .Concat(courses(ev).Select(c => c.Name + ": no results"));
            var document = new PdfDocument();
            // gfx is disposed before Save, so all drawing is complete when the document is
            // written.
            using (var gfx = XGraphics.FromPdfPage(document.AddPage()))
            {
                var font = new XFont("Arial", 12);
                var y = 50.0;
                foreach (var line in lines)
                {
                    gfx.DrawString(line, font, XBrushes.Black, 50, y);
                    // Line n is drawn at y = 50 + 20n on the one page. For example, the first
                    // course line, at index 4, lands at y = 130.
                    y += 20;
                }
            }
            document.Save(fileName);
        }

        private static IEnumerable<Course> courses(Event ev)
        {
            // A null Courses gives an empty sequence, so an event without courses exports only its
            // header, both in XML and in PDF.
            return ev.Courses ?? Enumerable.Empty<Course>();
        }
    }
}
