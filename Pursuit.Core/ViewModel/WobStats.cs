/*
 * Holds a work object, its row indent level and an array of minute durations.
 */
namespace Pursuit.Core.ViewModel
{
    public class WobStats
    {
        public WorkObject Wob { get; set; }
        public int RowIndentLevel { get; set; }
        public int[] TaskTimeDurationMinutes { get; set; }
    }
}
