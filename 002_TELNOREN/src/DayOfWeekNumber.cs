/// <summary>
/// Names the seven weekdays, Monday through Sunday, with consecutive values 49 to 55.
/// </summary>
public enum DayOfWeekNumber
{
    Monday      = 49,
    Tuesday     = 50,
    Wednesday   = 51,
    Thursday    = 52,
    Friday      = 53,
    Saturday    = 54,
    Sunday      = 55
}
