// Stand-in for the form designer's shared library, which can't be had here: the value of a date
// item, which may be partial.
using System;

namespace LanlaNex.Designer.Shared.Functions
{
    public class PFDateTime
    {
        [Flags]
        public enum DateTimeComponentType
        {
            Year = 1,
            Month = 2,
            Day = 4,
            Hour = 8,
            Minute = 16,
            Second = 32,
            AllAvailable = Year | Month | Day | Hour | Minute | Second
        }

        private readonly DateTime _value;
        private readonly DateTimeComponentType _components;

        public PFDateTime(DateTime value, DateTimeComponentType components)
        {
            _value = value;
            _components = components;
        }

        public int Year
        {
            get { return _value.Year; }
        }

        public int Month
        {
            get { return _value.Month; }
        }

        public int Day
        {
            get { return _value.Day; }
        }

        public int Hour
        {
            get { return _value.Hour; }
        }

        public int Minute
        {
            get { return _value.Minute; }
        }

        public int Second
        {
            get { return _value.Second; }
        }

        public bool MonthAllowed
        {
            get { return (_components & DateTimeComponentType.Month) != 0; }
        }

        public bool DayAllowed
        {
            get { return (_components & DateTimeComponentType.Day) != 0; }
        }

        public bool HourAllowed
        {
            get { return (_components & DateTimeComponentType.Hour) != 0; }
        }

        public bool MinuteAllowed
        {
            get { return (_components & DateTimeComponentType.Minute) != 0; }
        }

        public bool SecondAllowed
        {
            get { return (_components & DateTimeComponentType.Second) != 0; }
        }

        public bool YearUnknown { get; set; }
        public bool YearEmpty { get; set; }
        public bool MonthUnknown { get; set; }
        public bool MonthEmpty { get; set; }
        public bool DayUnknown { get; set; }
        public bool DayEmpty { get; set; }
        public bool HourUnknown { get; set; }
        public bool HourEmpty { get; set; }
        public bool MinuteUnknown { get; set; }
        public bool MinuteEmpty { get; set; }
        public bool SecondUnknown { get; set; }
        public bool SecondEmpty { get; set; }

        public static explicit operator PFDateTime(DateTime value)
        {
            return new PFDateTime(value, DateTimeComponentType.AllAvailable);
        }

        public static explicit operator DateTime(PFDateTime value)
        {
            return value._value;
        }
    }
}
