/*
 * Holds the user's application settings (imported log files, search options, editor and export
 * choices) and saves or loads them as XML. The Save* flags decide which members Serialization
 * writes: each flag that is off adds an XmlIgnore override for its members, and one serializer is
 * cached for each combination of flags. Deserialization reads with a plain serializer, so members
 * missing from the file keep their defaults. The export options and the IDE and invalid-character
 * switches raise PropertyChanged when set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;

namespace LogAnalyzer
{
    public class Settings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property name; nothing happens when no handler is
        /// attached.
        /// </summary>
        public void OnPropertyChanged(string name)
        {//The PropertyChanged event can indicate all properties on the object have changed by using either null or String.Empty as the property name in the PropertyChangedEventArgs.
            var handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        //Imported files in the form of List
        public List<LogFile> importedLogFileList { get; set; }

        //Search options
        public string m_SearchProjectPath { get; set; }
        /// <summary>
        /// These three search options are written only when SaveSearchOptions is true;
        /// m_SearchProjectPath above depends on SaveSearchProjectPath instead.
        /// </summary>
        public List<LOG_LEVEL> m_SearchLogLevel { get; set; }
        public string m_SearchDateTime { get; set; }
        public string m_SearchKeyWord { get; set; }

        private bool _bSaveColorSettings { get; set; }
        public bool SaveColorSettings
        {
            get { return _bSaveColorSettings; }
            set { _bSaveColorSettings = value; }
        }
        private bool _bSaveSearchOptions { get; set; }
        public bool SaveSearchOptions
        {
            get { return _bSaveSearchOptions; }
            set { _bSaveSearchOptions = value; }
        }
        private bool _bSaveSearchProjectPath { get; set; }
        public bool SaveSearchProjectPath
        {
            get { return _bSaveSearchProjectPath; }
            set { _bSaveSearchProjectPath = value; }
        }
        private bool _bSaveImportedFiles { get; set; }
        public bool SaveImportedFiles
        {
            get { return _bSaveImportedFiles; }
            // Turning imported-file saving off also turns search-option saving off; turning it on
            // leaves SaveSearchOptions as it is.
            set
            {
                _bSaveImportedFiles = value;
                if (!_bSaveImportedFiles)
                {
                    SaveSearchOptions = false;
                }
            }
        }

        private bool _bExportToOneFile { get; set; }
        /// <summary>
        /// XmlIgnore keeps the export switches and the IDE switch out of the settings file, so they
        /// start as false after Deserialization.
        /// </summary>
        [XmlIgnore]
        public bool ExportToOneFile
        {
            get { return _bExportToOneFile; }
            set { _bExportToOneFile = value; OnPropertyChanged("ExportToOneFile"); }
        }

        private bool _bExportContentCompressed { get; set; }
        [XmlIgnore]
        public bool ExportContentCompressed
        {
            get { return _bExportContentCompressed; }
            set { _bExportContentCompressed = value; OnPropertyChanged("ExportContentCompressed"); }
        }

        private bool _bDoubleClickToOpenSourceInIDE { get; set; }

        [XmlIgnore]
        public bool DoubleClickToOpenSourceInIDE
        {
            get { return _bDoubleClickToOpenSourceInIDE; }
            set { _bDoubleClickToOpenSourceInIDE = value; OnPropertyChanged("DoubleClickToOpenSourceInIDE"); }
        }

        private string m_OrgImportPath { get; set; }
        public string OriginalImportPath
        {
            get { return m_OrgImportPath; }
            set { m_OrgImportPath = value; }
        }
        private string m_CustomEditorPath { get; set; }
        public string CustomEditorPath
        {
            get { return m_CustomEditorPath; }
            set { m_CustomEditorPath = value; }
        }

        private bool m_RemoveInvalidChars { get; set; }
        /// <summary>
        /// Unlike the XmlIgnore switches above, this flag is saved to the file as well as raising
        /// PropertyChanged.
        /// </summary>
        public bool RemoveInvalidChars
        {
            get { return m_RemoveInvalidChars; }
            set { 
                m_RemoveInvalidChars = value;
                OnPropertyChanged("RemoveInvalidChars"); }
        }

        // A serializer built with overrides loads a new assembly each time, so one is kept for
        // each combination of the Save* flags that choose the overrides.
        private static readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// write importedFileList, and search options into the settings file
        /// </summary>
        /// <param name="FileName"></param>
        public static bool Serialization(string FileName, Settings settings)
        {
            // Returns true once the file is written, and false after logging any exception, e.g. a
            // null settings object or an unwritable path.
            XmlSerializer writer = null;
            TextWriter textWriter = null;
            try
            {
                // One XmlAttributes instance with XmlIgnore set is shared by every override; the
                // member names passed below must match the property names exactly.
                var attributes = new XmlAttributes();
                attributes.XmlIgnore = true;

                var overrides = new XmlAttributeOverrides();

                if (!settings._bSaveSearchOptions)
                {
                    overrides.Add(typeof(Settings), "m_SearchLogLevel", attributes);
                    overrides.Add(typeof(Settings), "m_SearchDateTime", attributes);
                    overrides.Add(typeof(Settings), "m_SearchKeyWord", attributes);
                }
                if (!settings._bSaveSearchProjectPath)
                {
                    overrides.Add(typeof(Settings), "m_SearchProjectPath", attributes);
                }

                // OriginalImportPath is dropped together with the imported file list.
                if (!settings._bSaveImportedFiles)
                {
                    overrides.Add(typeof(Settings), "importedLogFileList", attributes);
                    overrides.Add(typeof(Settings), "OriginalImportPath", attributes);
                }

                if (File.Exists(FileName))
                {   // 删除文件，重新保存
                    // The previous file is removed before anything is written, so it is not kept
                    // if a later step fails.
                    File.Delete(FileName);
                }

                // The key is the three flags as text in a fixed order; e.g. search options on,
                // project path off and imported files on give "TrueFalseTrue". The overrides
                // depend only on these flags, so every call with the same key needs the same
                // serializer.
                string serializerKey = string.Format("{0}{1}{2}", settings._bSaveSearchOptions, settings._bSaveSearchProjectPath, settings._bSaveImportedFiles);
                // The dictionary is static and shared, so lookup and insertion happen under its
                // lock.
                lock (serializers)
                {
                    if (!serializers.TryGetValue(serializerKey, out writer))
                        serializers[serializerKey] = writer = new XmlSerializer(typeof(Settings), overrides);
                }
                textWriter = new StreamWriter(@FileName);
                writer.Serialize(textWriter, settings);

                textWriter.Flush();
                textWriter.Close();
                textWriter.Dispose();

                textWriter = null; writer = null;

                return true;
            }
            catch (Exception err)
            {
                CommonLog.ExceptionHandler.HandleException(typeof(Settings).Name, err);

                if (textWriter != null)
                {
                    // Closing flushes again, which fails again for the same reason (a full disk, say).
                    try
                    {
                        textWriter.Flush();
                        textWriter.Close();
                        textWriter.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    textWriter = null;
                }
                if (writer != null) writer = null;

                return false;
            }
        }

        /// <summary>
        /// read settings file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Settings Deserialization(string fileName)
        {
            // Returns null after logging when the file is missing or its XML does not match
            // Settings.
            Settings settings = null;
            XmlSerializer serializer = null;
            FileStream fileStream = null;

            try
            {
                // Built without overrides, so every member present in the file is read back,
                // whatever the Save* flags were when it was written. The XmlSerializer(Type)
                // constructor reuses its generated assembly, so no cache is needed here.
                serializer = new XmlSerializer(typeof(Settings));
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                settings = (Settings)serializer.Deserialize(fileStream);
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
                serializer = null;
            }
            catch (Exception err)
            {
                CommonLog.ExceptionHandler.HandleException(typeof(Settings).Name, err);

                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
                if (serializer != null) serializer = null;
            }

            return settings;
        }
    }
}
