/*
 * Holds parsed log entries, plus the comparers and text layouts used to order and display them.
 * Log carries the time, level, text and line number of one entry. ComposedLog adds the source
 * file, the module name and a Format switch that picks between a short time-only layout and a full
 * date-time layout. SortComparer orders ComposedLog objects by one chosen column, applying the
 * direction as a multiplier on the comparison result.
 */
using System;
using System.Collections;

namespace LogAnalyzer
{
	public class Log
	{
		public DateTime logTime { get; set; }
		public LOG_LEVEL logLevel { get; set; }
		public string logContent { get; set; }
		public int logLineNumber { get; set; }
	}

	/// <summary>
	/// Negates the tick comparison, so a later time compares as smaller and sorts first.
	/// ComparerDatTimeDesc below keeps the natural order, with earlier times first.
	/// </summary>
	public class ComparerDatTimeAsc : System.Collections.Generic.IComparer<DateTime>
	{
		public int Compare(DateTime x, DateTime y)
		{
			return x.Ticks.CompareTo(y.Ticks) * (-1);
		}
	}

	public class ComparerDatTimeDesc : System.Collections.Generic.IComparer<DateTime>
	{
		public int Compare(DateTime x, DateTime y)
		{
			return x.Ticks.CompareTo(y.Ticks);
		}
	}

    public class ComposedLog : Log
    {
        public int Format;

        public string LogFileName { get; set; }
        public string moduleName { get; set; }

        /// <summary>
        /// Uses the same layouts as ToString(), except that passing "No Content" in any letter case
        /// leaves out the message text. With Format 1, a time of 12:03:04.567, LL_SERIOUS_ERROR and
        /// text "abc" give "12:03:04-567 [LL_DANGER]abc", with the tag joined to the text and no
        /// space between. When content is dropped, the result is "12:03:04-567 [LL_DANGER]".
        /// </summary>
        public string ToString(string Param)
        {
            string str;


            str = "";
            bool bNoContent         = "No Content".Equals(Param, System.StringComparison.OrdinalIgnoreCase);

            if (Format == 1)
            {
                str += logTime.ToString("HH:mm:ss-fff");

                switch (logLevel)
                {
                    case LOG_LEVEL.LL_NORMAL_LOG:
                        str += " [LL_NORMAL]";
                        break;

                    case LOG_LEVEL.LL_SERIOUS_ERROR:
                        str += " [LL_DANGER]";
                        break;

                    default:
                        str += " ";
                        break;
                }

                if(!bNoContent) str += logContent;
            }
            else
            {
                // The slashes and colons in this pattern are replaced by the current culture's
                // date and time separators, so the output can differ between machines.
                str += logTime.ToString("[yyyy/MM/dd HH:mm:ss:fff]");
                str = str + " (" + logLevel.ToString() + ")";
                if (!bNoContent) str = str + " " + logContent;
            }
            return str;
        }

        public override string ToString()
        {
            string str;
            str = "";
            if (Format == 1)
            {
                str += logTime.ToString("HH:mm:ss-fff");
                switch (logLevel)
                {
                    case LOG_LEVEL.LL_NORMAL_LOG:
                        str += " [LL_NORMAL]";
                        break;

                    case LOG_LEVEL.LL_SERIOUS_ERROR:
                        str += " [LL_DANGER]";
                        break;

                    default:
                        str += " ";
                        break;
                }
                str += logContent;
            }
            else
            {
                str += logTime.ToString("[yyyy/MM/dd HH:mm:ss:fff]");
                str = str + " (" + logLevel.ToString() + ")";
                str = str + " " + logContent;
            }
            return str;
        }

        public class SortComparer : IComparer
        {
            public SORT_COLUMN sortColumn { get; set; }
            public SORT_DIRECTION sortDirection { get; set; }

            /// <summary>
            /// The enum value of the direction is used directly as the factor applied to every
            /// column comparison.
            /// </summary>
            private int sign => (int)sortDirection;

            public SortComparer()
            {
                sortColumn      = SORT_COLUMN.LOG_TIME;
                sortDirection   = SORT_DIRECTION.SORT_ASCENDING;
            }

            public SortComparer(SORT_COLUMN column, SORT_DIRECTION direction)
            {
                sortColumn      = column;
                sortDirection   = direction;
            }

            /// <summary>
            ///  Compare
            /// </summary>
            public int Compare(object x, object y)
            {
                ComposedLog _x  = x as ComposedLog;
                ComposedLog _y  = y as ComposedLog;

                int ret         = 0;

                // Any column not matched here falls through to the time comparison. That
                // comparison gets an extra -1, so for the same direction, time runs opposite to
                // the other columns.
                if      (sortColumn == SORT_COLUMN.LOG_LEVEL)       ret = sign * _x.logLevel.CompareTo(_y.logLevel);
                else if (sortColumn == SORT_COLUMN.LOG_CONTENT)     ret = sign * _x.logContent.CompareTo(_y.logContent);
                else if (sortColumn == SORT_COLUMN.LOG_FILE_NAME)   ret = sign * _x.LogFileName.CompareTo(_y.LogFileName);
                else if (sortColumn == SORT_COLUMN.LOG_MODULE)
                {
                    // A null module name on the left equals another null; against a non-null name
                    // it returns sign * -1. A non-null name against a null one compares as
                    // greater, because string.CompareTo treats null as the smallest value.
                    if (_x.moduleName != null)
                        ret = sign * _x.moduleName.CompareTo(_y.moduleName);
                    else
                    {
                        if (_y.moduleName == null)
                            return 0;
                        else
                            return sign * -1;
                    }
                }
                else                                                ret = sign * _x.logTime.CompareTo(_y.logTime) * -1;

                return ret;
            }
        }
    } // end of class ComposedLog
} // end of namespace
