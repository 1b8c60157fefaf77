using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace VBETools
{
    /// <summary>
    /// VBETools Performance Test result collection Class
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IPerfTestResultEvents))]
    [Description("Performance Tester result data")]
    [Guid("4804E7D5-6A43-4147-9D00-DEBBF5180A31")]
    public class PerfTestResult : IPerfTestResult
    {
        /// <summary>
        /// Gets or sets the log entry sequence number.
        /// </summary>
        /// <value>
        /// The sequence number.
        /// </value>
        public int Sequence { get; set; }

        /// <summary>
        /// Gets or sets the procedure identifier.
        /// </summary>
        /// <value>
        /// The current procedure identifier.
        /// </value>
        public string ProcId { get; set; }

        /// <summary>
        /// Gets or sets the count of Start/Stop pairs.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the total tracked interval in milliseconds.
        /// </summary>
        /// <value>
        /// The total milliseconds.
        /// </value>
        public double TotalMilliseconds { get; set; }

        /// <summary>
        /// Gets or sets the maximum interval in milliseconds.
        /// </summary>
        /// <value>
        /// The maximum milliseconds.
        /// </value>
        public double MaxMilliseconds { get; set; }

        /// <summary>
        /// Gets the average milliseconds per Start/Stop period.
        /// </summary>
        /// <value>
        /// The average milliseconds.
        /// </value>
        public double AvgMilliseconds
        {
            get
            {
                // A zero count yields 0 instead of dividing by zero, which would give NaN.
                return Count == 0 ? 0 : this.TotalMilliseconds / this.Count;
            }
        }

        /// <summary>
        /// Gets the total time tracked in Excel date units (days).
        /// </summary>
        /// <value>
        /// The total time.
        /// </value>
        public double TotalTime
        {
            get
            {
                // One day is 86,400,000 ms, so 43,200,000 ms gives 0.5.
                return this.TotalMilliseconds / (24 * 60 * 60 * 1000);
            }
        }

        /// <summary>
        /// Gets the maximum time tracked in Excel date units (days).
        /// </summary>
        /// <value>
        /// The maximum time.
        /// </value>
        public double MaxTime
        {
            get
            {
                return this.MaxMilliseconds / (24 * 60 * 60 * 1000);
            }
        }

        /// <summary>
        /// Gets the average time per Start/Stop period in Excel date units (days).
        /// </summary>
        /// <value>
        /// The average time.
        /// </value>
        public double AvgTime
        {
            get
            {
                return this.AvgMilliseconds / (24 * 60 * 60 * 1000);
            }
        }

        /// <summary>
        /// Gets the total tracked interval as a DateTime time value.
        /// </summary>
        /// <value>
        /// The total DateTime.
        /// </value>
        public DateTime TotalDT
        {
            get
            {
                // FromOADate counts from the OLE base date of 30 Dec 1899, so only the time-of-day
                // part is meaningful. A total of one day or more spills into the date and drops
                // out of the HH:mm:ss format.
                return DateTime.FromOADate(this.TotalTime);
            }
        }

        /// <summary>
        /// Gets the maximum interval as a DateTime time value.
        /// </summary>
        /// <value>
        /// The maximum DateTime.
        /// </value>
        public DateTime MaxDT
        {
            get
            {
                // Uses the same day-fraction conversion as TotalDT.
                return DateTime.FromOADate(this.MaxTime);
            }
        }

        /// <summary>
        /// Gets the average interval as a DateTime time value.
        /// </summary>
        /// <value>
        /// The average DateTime.
        /// </value>
        public DateTime AvgDT
        {
            get
            {
                // When Count is 0 this gives the base date at 00:00:00.
                return DateTime.FromOADate(this.AvgTime);
            }
        }
        /// <summary>
        /// Gets the interval as single line <TAB>-separated values to debug window.
        /// </summary>
        /// <value>
        /// The <TAB>-separated string.
        /// </value>
        public string AsString
        {
            get
            {
                // Durations are shown as clock times. With the HH format, 1.5 seconds prints as
                // 00:00:01.500, and anything past 24 hours wraps around.
                return string.Format("{0:0}\t{1}\t{2:#,##0}\t{3:HH:mm:ss.fff}\t{4:HH:mm:ss.fff}\t{5:HH:mm:ss.fff}",
                    Sequence, ProcId, Count, TotalDT, AvgDT, MaxDT);
            }
        }


        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return AsString;
        }

    }
}
