using System;
using System.IO;

namespace FavoritesExport
{
    class UrlHelper
    {
        /// <summary>
        /// Returns the text after the first "URL=" in any case that starts a line, up to the next
        /// CRLF, so a key such as "BASEURL=" is passed over; a value with no CRLF after it returns
        /// false with an empty url.
        /// </summary>
        public static bool GetURL(FileInfo fileInfo, out string url)
        {
            url = "";
            string prefix = "URL=";

            var fs = File.OpenRead(fileInfo.FullName);
            // StreamReader honours a byte order mark and otherwise reads UTF-8.
            var sr = new StreamReader(fs);
            string s = sr.ReadToEnd();
            sr.Close();
            fs.Close();

            // With a line break put before the text, i is where "URL=" starts in s.
            int i = ("\n" + s).IndexOf("\n" + prefix, StringComparison.OrdinalIgnoreCase);

            if (i >= 0)
            {
                i += prefix.Length;
                var j = s.IndexOf("\r\n", i);
                if (j >= 0)
                {
                    url = s.Substring(i, j - i);
                    return true;
                }
            }

            return false;
        }

    }
}
