/*
 * Helpers for the log tool: detecting a text file's or stream's encoding from a byte-order mark or
 * a strict UTF-8 trial read, checking the current user's registry for known application keys and
 * whether Excel is registered, and DataGrid extensions that return row and cell containers. When
 * virtualization has not created a container, GetRow and GetCell force layout and scroll the item
 * into view before asking again. GetCell by indexes goes through GetRow, then finds the row's cell
 * presenter with the recursive GetVisualChild search. Encoding and registry failures inside the
 * try blocks are reported through ExceptionHandler.HandleException, and a fallback value is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CommonLog;
using Microsoft.Win32;

namespace LogAnalyzer
{
    class Utilities
    {
        public static EnviObj logEnviObj;
        /// <summary>
        /// Reads the first four bytes and tests them against the known byte-order marks. The order
        /// matters because the little-endian UTF-32 mark begins with the same two bytes as the
        /// little-endian UTF-16 mark. If no mark matches, the file is reopened and its first line
        /// is decoded as strict UTF-8.
        /// </summary>
        public static Encoding GetEncoding(string filename, ref bool bHasBom)
        {
            // Stays false when the result comes from the UTF-8 trial read.
            bHasBom = false;
            Encoding encoding = Encoding.Default;
            // A file shorter than four bytes leaves the unread entries at zero. For example, an
            // empty file matches no mark and goes to the UTF-8 trial.
            byte[] byte4 = new byte[4];
            FileStream fs = null;

            using (fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                fs.Read(byte4, 0, 4);
            }

            if (byte4[0] == 0x2b && byte4[1] == 0x2f && byte4[2] == 0x76)
            {
                bHasBom = true;
                return Encoding.UTF7;
            }
            else if (byte4[0] == 0xef && byte4[1] == 0xbb && byte4[2] == 0xbf)
            {
                bHasBom = true;
                return Encoding.UTF8;
            }
            else if (byte4[0] == 0 && byte4[1] == 0 && byte4[2] == 0xfe && byte4[3] == 0xff)
            {
                bHasBom = true;
                return new UTF32Encoding(true, true, false);
            }
            else if (byte4[2] == 0 && byte4[3] == 0 && byte4[1] == 0xfe && byte4[0] == 0xff)
            {
                // Little-endian UTF-32 is tested before the two-byte little-endian UTF-16 test
                // below, which would also match these bytes.
                bHasBom = true;
                return new UTF32Encoding(false, true, false);
            }
            else if (byte4[0] == 0xff && byte4[1] == 0xfe)
            {
                bHasBom = true;
                return new UnicodeEncoding(false, true, false);
            }
            else if (byte4[0] == 0xfe && byte4[1] == 0xff)
            {
                bHasBom = true;
                return new UnicodeEncoding(true, true, false);
            }

            // check UTF8
            try
            {
                try
                {
                    // fs stays assigned until the reader has closed it, so the finally block
                    // disposes it if the reader is never created.
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    try
                    {
                        // The second constructor argument makes the decoder throw on invalid
                        // bytes, so bad UTF-8 raises a DecoderFallbackException, which derives
                        // from ArgumentException. Only the first line is decoded, so bytes that
                        // are invalid only in later lines still yield UTF-8.
                        using (StreamReader sr = new StreamReader(fs, new UTF8Encoding(false, true)))
                        {
                            sr.ReadLine();
                            encoding = sr.CurrentEncoding;
                        }
                        // Disposing the reader also closed fs, so the reference is cleared to keep
                        // the finally block from disposing it again.
                        fs = null;
                    }
                    catch (System.ArgumentException ex) // if failed, use ANSI
                    {
                        // Invalid UTF-8 falls back to Encoding.Default.
                        encoding = Encoding.Default;
                        ExceptionHandler.HandleException("Utilities", ex);
                    }
                    catch (Exception ex)
                    {
                        // Any other read failure falls back to UTF-8 without a byte-order mark.
                        encoding = new UTF8Encoding(false);
                        ExceptionHandler.HandleException("Utilities", ex);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException("Utilities", ex);
                }
            }
            finally
            {
                if (fs != null)
                    fs.Dispose();
            }

            return encoding;
        }

        /// <summary>
        /// Same detection as the file overload, but it probes a caller-owned stream. The stream
        /// must be seekable, because it is rewound to offset 0 after the mark check and after the
        /// trial read, whatever position it started at.
        /// </summary>
        public static Encoding GetEncoding(Stream stream, ref bool bHasBom)
        {
            bHasBom = false;
            Encoding encoding;

            byte[] byte4 = new byte[4];

            // A stream shorter than four bytes leaves the unread entries at zero, so no mark
            // matches.
            stream.Read(byte4, 0, 4);

            stream.Seek(0, SeekOrigin.Begin);

            if (byte4[0] == 0x2b && byte4[1] == 0x2f && byte4[2] == 0x76)
            {
                bHasBom = true;
                return Encoding.UTF7;
            }
            else if (byte4[0] == 0xef && byte4[1] == 0xbb && byte4[2] == 0xbf)
            {
                bHasBom = true;
                return Encoding.UTF8;
            }
            else if (byte4[0] == 0 && byte4[1] == 0 && byte4[2] == 0xfe && byte4[3] == 0xff)
            {
                bHasBom = true;
                return new UTF32Encoding(true, true, false);
            }
            else if (byte4[2] == 0 && byte4[3] == 0 && byte4[1] == 0xfe && byte4[0] == 0xff)
            {
                bHasBom = true;
                return new UTF32Encoding(false, true, false);
            }
            else if (byte4[0] == 0xff && byte4[1] == 0xfe)
            {
                bHasBom = true;
                return new UnicodeEncoding(false, true, false);
            }
            else if (byte4[0] == 0xfe && byte4[1] == 0xff)
            {
                bHasBom = true;
                return new UnicodeEncoding(true, true, false);
            }

            // check UTF8
            try
            {
                // This is the same strict UTF-8 test as the file variant, so an ArgumentException
                // here means invalid UTF-8. The caller's stream stays open and is rewound again.
                using (StreamReader sr = new StreamReader(stream, new UTF8Encoding(false, true), false, 1024, true))
                {
                    sr.ReadLine();
                    encoding = sr.CurrentEncoding;
                }
                // Rewinds again so the caller reads from the beginning after the trial read.
                stream.Seek(0, SeekOrigin.Begin);
            }
            catch (System.ArgumentException ex) // if failed, use ANSI
            {
                // Invalid UTF-8 falls back to Encoding.Default, as in the file overload.
                encoding = Encoding.Default;
                ExceptionHandler.HandleException("Utilities", ex);
            }
            catch (Exception ex)
            {
                encoding = new UTF8Encoding(false);
                ExceptionHandler.HandleException("Utilities", ex);
            }

            return encoding;
        }

        /// <summary>
        /// Check the apps' registry keys.
        /// </summary>
        /// <returns>The dictionary of these apps: key is a display name, value is the reigstry.</returns>
        public static Dictionary<string, string> DetectExistingRegistry()
        {
            // Maps each found application's display name to its full registry path. A duplicate
            // display name makes Add throw, and that entry is handled by the catch block like any
            // other failure.
            Dictionary<string, string> app = new Dictionary<string, string>();
            // Every entry is tried in turn; a failure on one entry does not stop the others.
            for (int i = 0; i < AppNames.All.Count; i++)
            {
                var info = AppNames.All[i];
                var key = string.Format(@"HKEY_CURRENT_USER\SOFTWARE\Sollano\{0}", info.RegistryName);
                try
                {
                    var startKeyIndex = key.IndexOf(@"HKEY_CURRENT_USER");
                    // The sub-key starts after "HKEY_CURRENT_USER\". For example,
                    // "HKEY_CURRENT_USER\SOFTWARE\...\{RegistryName}" becomes
                    // "SOFTWARE\...\{RegistryName}".
                    startKeyIndex += @"HKEY_CURRENT_USER\".Length;
                    var partKey = key.Substring(startKeyIndex);
                    // OpenSubKey returns null when the key is absent, and that application is then
                    // skipped. The key is opened read-only and is only checked for existence.
                    using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(partKey))
                    {
                        if (rk != null)
                        {
                            app.Add(info.DisplayName, key);
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException("Utilities", e);
                    // Each failing entry shows its own message box, so several failures produce
                    // several boxes.
                    MessageBox.Show(e.Message);
                }
            }

            return app;
        }

        /// <summary>
        /// Reads the default value of the CurVer key under Excel.Application. Registry.GetValue
        /// returns null when the key is missing and the supplied default 0 when the value is
        /// missing. Because 0 is an int, the string cast then gives null, so both cases return
        /// false.
        /// </summary>
        public static bool IsExcelInstalled()
        {
            try
            {
                var keyValue = Registry.GetValue(@"HKEY_CLASSES_ROOT\Excel.Application\CurVer", string.Empty, 0);
                var hkeyStr = keyValue as string;
                if (hkeyStr != null && !string.IsNullOrEmpty(hkeyStr))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }

            return false;
        }
    }
    /// <summary>
    /// GridOp類別提供操作DateGrid的輔助方法
    /// </summary>
    static class GridOp
    {
        /// <summary>
        /// 取得指定的DataGridRow, 
        /// 指定的Row顯示在UI時，可直接取得；
        /// 未顯示在UI時，介面會強制更新。
        /// </summary>
        /// <param name="grid"></param> DataGrid
        /// <param name="index"></param>To get row index
        /// <returns>The data grid row.</returns>
        public static DataGridRow GetRow(this DataGrid grid, int index)
        {
            // ContainerFromIndex returns null for a row that virtualization has not generated yet.
            var row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                // 若該行尚未Render，則透過UpdateLayout()及ScrollIntoView()進行該行的Render
                grid.UpdateLayout();
                // grid.Items[index] throws for an index outside the item collection. Scrolling
                // makes the generator create the row, but the second lookup can still return null.
                grid.ScrollIntoView(grid.Items[index]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }

            return row;
        }

        /// <summary>
        /// 透過指定的grid與rowindex與columnIndex取得指定儲存格。
        /// 指定的儲存格顯示在UI時，可直接取得；
        /// 未顯示在UI時，介面會強制更新。
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public static DataGridCell GetCell(DataGrid grid, DataGridRow row, int column)
        {
            // A null row, such as one GetRow could not produce, gives a null cell.
            if (row != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);

                // try to get the cell but it may possibly be virtualized
                if (presenter == null)
                {
                    // now try to bring into view and retreive the cell
                    grid.ScrollIntoView(row.Item, grid.Columns[column]);
                    grid.UpdateLayout();
                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                }

                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);

                return cell;
            }

            return null;
        }

        /// <summary>
        ///取得指定的儲存格。
        /// 指定的儲存格顯示在UI時，可直接取得；
        /// 未顯示在UI時，介面會強制更新。
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public static DataGridCell GetCell(DataGrid grid, int row, int column)
        {
            // GetRow supplies the container, scrolling if needed; GetCell then finds the presenter
            // and asks it for the cell container at that column index.
            DataGridRow rowContainer = grid.GetRow(row);
            return GetCell(grid, rowContainer, column);
        }

        //重要：此為遞迴方法，以特定的Visual（如GridRow）取得其第一個T類型的子代物件。
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            // Depth-first search: each child is tested before its own subtree, and an earlier
            // child's whole subtree is searched before the next sibling. Returns null when no
            // descendant is of type T.
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }
    }

}
