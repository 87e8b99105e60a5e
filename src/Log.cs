/*
 * A serializable container for processing statistics, kept separately for replays and for
 * favorites. Each has error and total counters, an error rate held as text, and a list of
 * timestamped log entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using WRA.Properties;

namespace WRA
{
    [Serializable()]
    public class Log
    {
        #region Logging Replays

        public double errors_replays { get; set; }

        public double total_replays { get; set; }

        public string errorrate_replays { get; set; }

        /// <summary>
        /// Lists are created here and again in the constructor. A new Log never holds a null list
        /// unless one is assigned through a setter.
        /// </summary>
        private List<LogItem> _Log_Replays = new List<LogItem>();
        public List<LogItem> Log_Replays
        {
            get { return _Log_Replays; }
            set { _Log_Replays = value; }
        }

        #endregion

        #region Logging Favorites

        public double errors_favorites { get; set; }

        public double total_favorites { get; set; }

        public string errorrate_favorites { get; set; }

        private List<LogItem> _Log_Favorites = new List<LogItem>();
        public List<LogItem> Log_Favorites
        {
            get { return _Log_Favorites; }
            set { _Log_Favorites = value; }
        }

        #endregion

        public Log()
        {
            _Log_Replays = new List<LogItem>();
            Log_Favorites = new List<LogItem>();
        }

        public static string GenerateLog(Log log)
        {
            string output = "";

            return output;
        }
    }

    /// <summary>
    /// Time and type are plain strings. The parameterless constructor lets XmlSerializer create an
    /// instance before it fills the properties.
    /// </summary>
    [Serializable()]
    public class LogItem
    {
        public string Time { get; set; }
        public string Type { get; set; }
        public string Content { get; set; }

        public LogItem(string time, string type, string content)
        {
            this.Time = time;
            this.Type = type;
            this.Content = content;
        }

        public LogItem()
        { }
    }
}
