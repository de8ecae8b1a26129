/*
 * Feature levels Basic, Advanced and Experimental, with fixed values 0 to 2.
 */
namespace Pursuit.Core
{
    public enum FeatureMode
    {
        Basic = 0,
        Advanced = 1,
        Experimental = 2
    }
}
