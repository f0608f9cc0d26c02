using System;
using System.Globalization;
using SyviTra.Common;

namespace SyviTra
{
    /// <summary>
    /// Represents a period of time in days, months or years (a trial period or the duration of a key).
    /// </summary>
    public class Period
    {
        #region Member Variables
        private int _value;
        private PeriodUnit _unit;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initializes an instance of Period.
        /// </summary>
        /// <param name="value">The number of units.</param>
        /// <param name="unit">The unit of the period.</param>
        public Period(int value, PeriodUnit unit)
        {
            this._value = value;
            this._unit = unit;
        }

        /// <summary>
        /// Initializes an instance of Period from the text that ToString gives.
        /// </summary>
        /// <param name="period">The period as text, such as "30 Days".</param>
        public Period(string period)
        {
            string[] parts = period.Split(' ');
            this._value = int.Parse(parts[0], CultureInfo.InvariantCulture);
            this._unit = (PeriodUnit)Enum.Parse(typeof(PeriodUnit), parts[1]);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds this period to a date.
        /// </summary>
        /// <param name="date">The date to start from.</param>
        /// <returns>The date at the end of the period.</returns>
        public DateTime AddToDate(DateTime date)
        {
            switch (this._unit)
            {
                case PeriodUnit.Months:
                    return date.AddMonths(this._value);
                case PeriodUnit.Years:
                    return date.AddYears(this._value);
                default:
                    return date.AddDays(this._value);
            }
        }

        /// <summary>
        /// Converts this period to a TimeSpan, counting a month as 30 days and a year as 365 days.
        /// </summary>
        /// <returns>The length of the period.</returns>
        public TimeSpan ToTimeSpan()
        {
            switch (this._unit)
            {
                case PeriodUnit.Months:
                    return TimeSpan.FromDays(this._value * 30);
                case PeriodUnit.Years:
                    return TimeSpan.FromDays(this._value * 365);
                default:
                    return TimeSpan.FromDays(this._value);
            }
        }

        /// <summary>
        /// Gets the period as text, such as "30 Days".
        /// </summary>
        /// <returns>The period as text.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", this._value, this._unit);
        }
        #endregion
    }
}
