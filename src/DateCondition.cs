/*
 * Passes while local time lies between the two bounds, both inclusive; a bound not matching the
 * format makes ParseExact throw, so Check throws instead of returning false.
 */
using System;
using System.Globalization;

public class DateCondition : Condition
{
    // Dates in ShopHelper.dateFormat; an empty bound leaves that side open.
    public string StartDate;
    public string EndDate;

    public override bool Check()
    {
        DateTime now = DateTime.Now;
        return (string.IsNullOrEmpty(StartDate) || now >= Parse(StartDate)) && (string.IsNullOrEmpty(EndDate) || now <= Parse(EndDate));
    }

    static DateTime Parse(string _Date)
    {
        return DateTime.ParseExact(_Date, ShopHelper.dateFormat, CultureInfo.InvariantCulture);
    }
}
