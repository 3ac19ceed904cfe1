namespace Telvotro_Lib
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using CsvHelper;

    /// <summary>
    /// Collects log messages in order and saves them, one a line, to a file on the desktop.
    /// </summary>
    public class Log_Handler
    {
        private List<string> msgs = new List<string>();

        public void log_msg(string msg)
        {
            msgs.Add(msg);
        }

        public void log_msgs(Log_Handler other)
        {
            msgs.AddRange(other.msgs);
        }

        public bool save_log_to_desktop(string file_name, out string path)
        {
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), file_name);
            try
            {
                File.WriteAllLines(path, msgs);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }

    public static class IO_Handler
    {
        /// <summary>
        /// Gives the chosen folder; false when the dialog is cancelled.
        /// </summary>
        public static bool try_select_directories(out IEnumerable<string> dirs)
        {
            dirs = new List<string>();
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                dirs = new List<string> { dialog.SelectedPath };
            }
            return true;
        }

        public static bool try_select_a_file(out string path)
        {
            path = "";
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                path = dialog.FileName;
            }
            return true;
        }

        /// <summary>
        /// Creates the folder, or empties it when it exists; false when that fails.
        /// </summary>
        public static bool try_get_a_empty_directory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }

    public static class Csv_Handler
    {
        /// <summary>
        /// The header row; null when the file cannot be read.
        /// </summary>
        public static List<string> get_headers(string path)
        {
            try
            {
                using (CsvReader csv = new CsvReader(new StreamReader(path), CultureInfo.InvariantCulture))
                {
                    csv.Read();
                    csv.ReadHeader();
                    return csv.HeaderRecord.ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the records, columns matched by header name to T's properties; on failure false
        /// with an empty list.
        /// </summary>
        public static bool try_get_object_list<T>(string path, out List<T> records)
        {
            records = new List<T>();
            try
            {
                using (CsvReader csv = new CsvReader(new StreamReader(path), CultureInfo.InvariantCulture))
                {
                    records = csv.GetRecords<T>().ToList();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
