/*
 * Downloads the page at a URL and returns the href target of each anchor tag found in its HTML.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TorvoVan
{
    public class Http
    {
        public static IEnumerable<string> ListFilesAtURL(string url)
        {
            List<string> items = new List<string>(500);

            using (HttpWebResponse httpRes = (HttpWebResponse)((HttpWebRequest)HttpWebRequest.Create(url)).GetResponse())
            using (StreamReader sr = new StreamReader(httpRes.GetResponseStream()))
            {
                string response = sr.ReadToEnd();
                // Matches only anchors written exactly as <a href="...">, with href as the sole,
                // double-quoted attribute; anchors in other forms are not picked up.
                Regex reg = new Regex("<a href=\".*?\">(?<name>.*?)</a>");

                MatchCollection matchList = reg.Matches(response);

                // See if we found any links. Add the target of each one to the list.
                if (matchList.Count > 0)
                {
                    foreach (Match match in matchList)
                    {
                        if (match.Success)
                        {
                            // Splitting the whole match on quotes turns <a href="b.txt">B</a> into
                            // ["<a href=", "b.txt", ">B</a>"], so index 1 is the link target
                            // rather than the captured link text.
                            string[] split = match.Groups[0].ToString().Split('\"');
                            items.Add(split[1]);
                        }
                    }
                }
            }

            return items;
        }
    }
}
