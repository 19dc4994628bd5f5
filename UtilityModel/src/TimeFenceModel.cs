/*
 * Describes a time-based fence: TimeFenceModel adds a SelectFenceModel to its base fence, and that
 * holds the TimeFenceRow array, each row giving a time zone type, start and end times and a list
 * of days. Nothing here parses or checks these values; times stay strings and unset references
 * stay null.
 */
using System.Collections.Generic;

namespace Utility.Model
{
    public class TimeFenceModel : BaseFenceModel
    {
        SelectFenceModel selectFence;
        public SelectFenceModel SelectFence
        {
            get
            {
                return this.selectFence;
            }
            set
            {
                this.selectFence = value;
            }
        }
    }

    public class TimeFenceRow
    {
        /// <summary>
        /// Stored as a raw int with no range check, so its meaning is decided by whatever reads it.
        /// </summary>
        int timeZoneType;
        string startTime;
        string endTime;
        List<string> days;
        public int TimeZoneType
        {
            get
            {
                return this.timeZoneType;
            }
            set
            {
                this.timeZoneType = value;
            }
        }
        public string StartTime
        {
            get
            {
                return this.startTime;
            }
            set
            {
                this.startTime = value;
            }
        }
        public string EndTime
        {
            get
            {
                return this.endTime;
            }
            set
            {
                this.endTime = value;
            }
        }
        public List<string> Days
        {
            get
            {
                return this.days;
            }
            set
            {
                this.days = value;
            }
        }
    }
}
