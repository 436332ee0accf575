/*
 * Searches one log file for every occurrence of a key and reports each hit as a FoundEntry holding
 * the file path, the 1-based line number, the hit's offset and the full text of that line.
 * FindEntries reads the whole file into one string while recording, in Line objects, where each
 * original line starts and how long it is. It then scans that string with IndexOf and maps every
 * hit back to its line through those records. Errors go to CommonLog.ExceptionHandler instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LogAnalyzer
{
    /// <summary>
    /// Start offset and length of one source line inside the joined text built by FindEntries; an
    /// index of -1 marks a record not yet placed.
    /// </summary>
    public class Line
    {
        public int index { get; set; }
        public int length { get; set; }
        public Line()
        {
            index = -1;
            length = 0;
        }
    }

    /// <summary>
    /// 此类是为实现查询一个文件的结果和过程而设置的
    /// </summary>
    public class FoundEntry
    {
        #region ===========定制的属性==============

        public string FullFileName { get; set; }

        public string FileNameWithoutExt
        {
            get
            {
                return Path.GetFileNameWithoutExtension(FullFileName);
            }
        }

        public int lineNumber { get; set; }

        /// <summary>
        /// Offset of the hit within the joined text of all lines, not a byte position in the file.
        /// </summary>
        public long index { get; set; }

        public string content { get; set; }

        #endregion ==============定制的属性==============

        public FoundEntry()
        {
            FullFileName = "";
            lineNumber = 0;
            index = -1;
            content = "";
        }

        /// <summary>
        /// 查找某个文件中包含关键字的记录
        /// </summary>
        /// <param name="FullFileName"></param>
        /// <param name="searchKey"></param>
        /// <returns></returns>
        public static List<FoundEntry> FindEntries(string FullFileName, string searchKey)
        {
            // The result stays null until the first hit, so callers get null, not an empty list,
            // for an empty key, a file with no hits, or a failure before any hit.
            List<FoundEntry> foundList = null;

            if (String.IsNullOrEmpty(searchKey))
            {
                return foundList;
            }

            try
            {
                bool hasBOM = false;
                // hasBOM is filled in by the call; only the returned encoding is used to decode
                // the file.
                Encoding encode = Utilities.GetEncoding(FullFileName, ref hasBOM);

                // To store all lines content in one string for efficiency
                string scanLines = "";
                List<Line> lines = new List<Line>();

                using (FileStream fs = new FileStream(FullFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (StreamReader reader = new StreamReader(fs, encode))
                {
                    {
                        while (true)
                        {
                            string tline = reader.ReadLine();
                            if (tline == null)
                            {
                                break;
                            }
                            Line line = new Line();
                            // Lines are joined with no separator, so each record's index is the
                            // running length of the text so far; e.g. lines "ab" and "cde" give
                            // records (0,2) and (2,3) over "abcde".
                            line.index = scanLines.Length;
                            line.length = tline.Length;

                            lines.Add(line);
                            scanLines += tline;
                        }
                    }
                }


                int found = -1;
                int fromIndex = 0;

                while (true)
                {
                    // search for key string in current file
                    found = scanLines.IndexOf(searchKey, fromIndex);
                    //if find key string
                    if (found >= 0)
                    {
                        FoundEntry foundEntry = new FoundEntry();
                        foundEntry.FullFileName = FullFileName;
                        foundEntry.index = found;

                        // A hit belongs to the line whose range holds its first character. Empty
                        // lines have length 0 and never match, and a key that runs past a line's
                        // end is still reported on the line where it starts.
                        foreach (Line line in lines)
                        {
                            if ((found >= line.index) && (found < (line.index + line.length)))
                            {
                                // IndexOf finds the record again to turn its position into a
                                // 1-based line number.
                                foundEntry.lineNumber = lines.IndexOf(line) + 1;
                                foundEntry.content = scanLines.Substring(line.index, line.length);
                                // create the new list if it does't exist and add log entry into the list.
                                if (foundList == null) foundList = new List<FoundEntry>();

                                foundList.Add(foundEntry);

                                break;
                            }
                        }
             
                        //continue search for next keystring
                        fromIndex = found + searchKey.Length;
                    }
                    else
                    {
                        // not found
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // After any exception the entries gathered so far are returned, or null if there
                // were none.
                CommonLog.ExceptionHandler.HandleException(typeof(FoundEntry).Name, ex);
            }

            return foundList;
        }
    }
}
