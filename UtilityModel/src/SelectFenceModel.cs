/*
 * Wraps an array of time fence rows; the array is null until assigned and is returned as stored.
 */
namespace Utility.Model
{
    public class SelectFenceModel
    {
        TimeFenceRow[] timeFenceRows;
        public TimeFenceRow[] TimeFenceRows
        {
            get
            {
                return this.timeFenceRows;
            }
            set
            {
                this.timeFenceRows = value;
            }
        }
    }
}
