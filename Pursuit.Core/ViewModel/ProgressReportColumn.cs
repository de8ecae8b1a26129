/*
 * Holds one report period: its begin and end dates, its title, and two integer totals.
 */
using System;

namespace Pursuit.Core.ViewModel
{
    public class ProgressReportColumn
    {
        public DateTime PeriodBeginDate { get; set; }
        public DateTime PeriodEndDate { get; set; }
        public string PeriodTitle { get; set; }
        public int TotalQuestTime { get; set; }
        public int AreasTouched { get; set; }
    }
}
