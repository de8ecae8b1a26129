/*
 * Day zones from Anytime through Night, plus SpecificTime, with fixed values 0 to 6.
 */
namespace Pursuit.Core
{
    public enum DoZone
    {
        Anytime = 0,
        Early = 1,
        Morning = 2,
        Afternoon = 3,
        Evening = 4,
        Night = 5,
        SpecificTime = 6
    }
}
