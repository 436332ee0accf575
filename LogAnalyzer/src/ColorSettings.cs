/*
 * Keeps an in-memory list of log-level and font-color pairs and saves it to, or loads it from, an
 * XML file with XmlSerializer. Because the class implements ICollection, XmlSerializer writes only
 * the items when saving, reading them through the int indexer and Count. When loading, it rebuilds
 * them by calling Add, so CollectionName is not stored. Both file methods pass failures to
 * CommonLog.ExceptionHandler instead of throwing: saving reports false and loading returns null.
 * ColorSetting is the item type and needs its public parameterless constructor so the serializer
 * can create items while reading.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace LogAnalyzer
{
    public class ColorSettings : ICollection
    {
        public string CollectionName;

        /// <summary>
        /// Creates or overwrites the file at filename. Returns true only when serialization, flush
        /// and close all complete, and returns false after logging any failure.
        /// </summary>
        public bool SerializeCollection(string filename)
        {
            bool bSucceeded;
            bSucceeded = false;
            XmlSerializer xmlSerializer = null;
            TextWriter writer = null;
            try
            {
                xmlSerializer = new XmlSerializer(typeof(ColorSettings));
                writer = new StreamWriter(filename);
                xmlSerializer.Serialize(writer, this);
                writer.Flush();
                writer.Close();
                writer.Dispose();
                writer = null;
                xmlSerializer = null;
                bSucceeded = true;
            }
            catch (Exception exception)
            {
                CommonLog.ExceptionHandler.HandleException("ColorSettings", exception);
                if (writer != null)
                {
                    // Closing flushes again, which fails again for the same reason (a full disk, say).
                    try
                    {
                        writer.Flush();
                        writer.Close();
                        writer.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    writer = null;
                }
                if (xmlSerializer != null)
                    xmlSerializer = null;
            }
            return bSucceeded;
        }

        /// <summary>
        /// Opens the file read-only while still letting other readers open it. Returns null when
        /// the file is missing, unreadable or not a matching XML document.
        /// </summary>
        public static ColorSettings DeserializeCollection(string fileName)
        {
            ColorSettings settings;
            settings = null;
            XmlSerializer xmlSerializer = null;
            FileStream fileStream = null;
            try
            {
                xmlSerializer = new XmlSerializer(typeof(ColorSettings));

                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                settings = (ColorSettings)xmlSerializer.Deserialize(fileStream);
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
                xmlSerializer = null;
            }
            catch (Exception exception)
            {
                CommonLog.ExceptionHandler.HandleException("ColorSettings", exception);
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
                if (xmlSerializer != null)
                    xmlSerializer = null;
            }
            return settings;
        }

        public ColorSetting this[int index] => (ColorSetting) ColorSettingArray[index];

        public void CopyTo(Array a, int index)
        {
            ColorSettingArray.CopyTo(a, index);
        }

        public int Count => ColorSettingArray.Count;

        /// <summary>
        /// The list itself is an unsynchronized ArrayList, so callers that share an instance across
        /// threads must lock on this object themselves.
        /// </summary>
        public object SyncRoot => this;

        public bool IsSynchronized => false;

        public IEnumerator GetEnumerator()
        {
            return ColorSettingArray.GetEnumerator();
        }

        // To add objects to the collection.
        public void Add(ColorSetting newSetting)
        {
            ColorSettingArray.Add(newSetting);
        }

        public void Clear()
        {
            ColorSettingArray.Clear();
        }

        /// <summary>
        /// Backing store for every collection member. It holds items as object, so the indexer
        /// casts each one back to ColorSetting.
        /// </summary>
        private ArrayList ColorSettingArray = new ArrayList();
    }

    public class ColorSetting
    {
        public LOG_LEVEL logLevel;
        public string fontColor;

        public ColorSetting()
        {
        }

        public ColorSetting(LOG_LEVEL logLevel, string fontColor)
        {
            this.logLevel   = logLevel;
            this.fontColor  = fontColor;
        }
    }
}
