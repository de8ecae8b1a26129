/*
 * Journal item ratings from NoEntry up to Proud, with fixed values 0 to 3.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public enum JournalItemEffectiveness
    {
        NoEntry = 0,
        Retrogressed = 1,
        Satisfied = 2,
        Proud = 3
    }
}
