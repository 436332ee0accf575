/*
 * Keeps a list of ModuleFileMapping pairs, each a file-name prefix string and a module file name
 * without extension, and persists the list as XML. The collection follows the same pattern as
 * ColorSettings. When saving, XmlSerializer reads items through the int indexer and Count; when
 * loading, it recreates them through Add, so only the mappings reach the file and CollectionName
 * does not. Saving returns a success flag and loading returns null on failure, in both cases after
 * the exception goes to CommonLog.ExceptionHandler.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace LogAnalyzer
{
    public class ModuleFileMapping
    {
        public string fileNameStartWith { get; set; }
        public string moduleFileNameWithoutExt { get; set; }

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create each mapping before it sets the
        /// two public properties from the XML elements.
        /// </summary>
        public ModuleFileMapping()
        {
        }

        public ModuleFileMapping(string fnameStartWith, string moudleFileName)
        {
            fileNameStartWith = fnameStartWith;
            moduleFileNameWithoutExt = moudleFileName;
        }
    }

    public class ModuleFileMappings : ICollection
    {
        public string CollectionName;

        /// <summary>
        /// Creates or replaces the file at filename. A failure at any step leaves bSucceeded false,
        /// and the file may then hold only part of the XML.
        /// </summary>
        public bool SerializeCollection(string filename)
        {
            bool bSucceeded;
            bSucceeded = false;
            XmlSerializer xmlSerializer = null;
            TextWriter writer =   null;
            try
            {
                xmlSerializer = new XmlSerializer(typeof(ModuleFileMappings));
                writer        = new StreamWriter(filename);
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
                CommonLog.ExceptionHandler.HandleException("ModuleFileMappings", exception);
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
        /// Reads with FileShare.Read so other readers can keep the file open. A missing file,
        /// malformed XML or a different root element yields null rather than an exception.
        /// </summary>
        public static ModuleFileMappings DeserializeCollection(string fileName)
        {
            ModuleFileMappings mappings;
            mappings = null;
            XmlSerializer xmlSerializer = null;
            FileStream fileStream =       null;
            try
            {
                xmlSerializer = new XmlSerializer(typeof(ModuleFileMappings));

                fileStream  = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                mappings    = (ModuleFileMappings) xmlSerializer.Deserialize(fileStream);
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
                xmlSerializer = null;
            }
            catch (Exception exception)
            {
                CommonLog.ExceptionHandler.HandleException("ModuleFileMappings", exception);
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
                if (xmlSerializer != null)
                {
                    xmlSerializer = null;
                }
            }
            return mappings;
        }

        /// <summary>
        /// Casts the stored object back to ModuleFileMapping. An index outside 0..Count-1 throws
        /// from ArrayList.
        /// </summary>
        public ModuleFileMapping this[int index] => (ModuleFileMapping) ModuleFileMappingArray[index];

        public void CopyTo(Array a, int index)
        {
            ModuleFileMappingArray.CopyTo(a, index);
        }

        public int Count => ModuleFileMappingArray.Count;

        public object SyncRoot => this;

        public bool IsSynchronized => false;

        public IEnumerator GetEnumerator()
        {
            return ModuleFileMappingArray.GetEnumerator();
        }

        // To add objects to the collection.
        public void Add(ModuleFileMapping newSetting)
        {
            ModuleFileMappingArray.Add(newSetting);
        }

        public void Clear()
        {
            ModuleFileMappingArray.Clear();
        }

        /// <summary>
        /// Appends the array's elements, in order, after the existing ones. Duplicates are kept,
        /// since nothing here checks for them.
        /// </summary>
        internal void AddRange(ModuleFileMapping[] availableMappings)
        {
            ModuleFileMappingArray.AddRange(availableMappings);
        }

        /// <summary>
        /// Untyped ArrayList behind every member. It is not synchronized, which is why
        /// IsSynchronized reports false.
        /// </summary>
        private ArrayList ModuleFileMappingArray = new ArrayList();
    }
}
