/*
 * Writes the export page as UTF-16 text. Start creates the file and writes the head and the
 * opening table, then folder headings and link rows are appended in call order, and Finish closes
 * the table and the file. Every call but Finish needs Start to have succeeded first, since all of
 * them write through the same writer.
 */
using System.IO;
using System.Net;
using System.Text;

namespace FavoritesExport
{
    class HtmlGenerator
    {
        private string mFilePath;
        private StreamWriter mWriter;

        public HtmlGenerator(string filePath)
        {
            mFilePath = filePath;
        }

        public void Start()
        {
            var fileStream = File.Create(mFilePath);
            mWriter = new StreamWriter(fileStream, Encoding.Unicode);

            mWriter.WriteLine("<HTML>");
            BuildHeader();
            mWriter.WriteLine("<BODY><TABLE class='Usual'>");
        }

        public void ExportDirStart(string dir)
        {
            // An empty heading row puts space between folders before the HTML-encoded folder name.
            mWriter.WriteLine("<TR><TD class='Directory'></TD></TR>");
            mWriter.WriteLine("<TR><TD class='Directory'>" + WebUtility.HtmlEncode(dir) + "</TD></TR>");
        }

        public void ExportDirFinish()
        {

        }

        public void ExportUrl(string url, string name)
        {
            // Both values are HTML-encoded, so a quote in the url cannot end the href attribute
            // early.
            mWriter.WriteLine("<tr><td><a href=\"{0}\">{1}</a></td></tr>", WebUtility.HtmlEncode(url), WebUtility.HtmlEncode(name));
        }

        public void Finish()
        {
            // Start may have failed to create the file, which leaves nothing to close.
            if (mWriter == null)
                return;
            mWriter.WriteLine("</TABLE></BODY></HTML>");
            mWriter.Close();
        }

        void BuildHeader()
        {
            mWriter.WriteLine("<HEAD>");
            mWriter.WriteLine("<STYLE>");
  
            mWriter.WriteLine(".Directory {font-size:16px;font-family:Times New Roman;font-weight:bold;color:brown}");
            mWriter.WriteLine(".Usual {font-size:12px;font-family:Times New Roman;}");
            mWriter.WriteLine("</STYLE>");
            mWriter.WriteLine("</HEAD>");
        }

    }
}
