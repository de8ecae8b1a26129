/*
 * Builds a time-spent report from finished task-time entries, grouped into three recent calendar
 * months and three recent workweeks. ComputeReport sets up the six columns, then walks each Area
 * under the root. It calls ComputeProjectProgressReport for pursuits and sums those results into
 * ambition rows; that method in turn calls ComputeCardProgressReport for cards, lists and targets.
 * Rows are appended to the flat WobStats list in display order, with depth taken from the shared
 * IndentLevel counter. Rows whose status is Future or later and that have no minutes are removed
 * again, and minutes roll up from cards to targets, projects, ambitions, areas and column totals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Pursuit.Core.ViewModel
{
    public class ProgressReport
    {
        /// <summary>
        /// Columns 0-2 are calendar months and 3-5 are workweeks; every row's minute array is sized
        /// by this constant.
        /// </summary>
        private const int NumberOfColumns = 6;
        public ProgressReportColumn[] Columns { get; private set; }
        /// <summary>
        /// Rows appear in output order; nesting comes only from each row's RowIndentLevel.
        /// </summary>
        public List<WobStats> WobStats { get; private set; }
        public List<WorkObject>[] Journal { get; set; }

        /// <summary>
        /// Shared depth counter. Each nested row takes ++IndentLevel and the matching exit
        /// decrements it, so the calls must stay balanced for sibling rows to share a level.
        /// </summary>
        private int IndentLevel = 0;

        /// <summary>
        /// Recomputes the report from scratch and replaces Columns and WobStats with new objects.
        /// The columns are built first because the cutoff for done items
        /// (Columns[0].PeriodBeginDate) and the bucketing of minutes both depend on them.
        /// </summary>
        public void ComputeReport()
        {
            Columns = new ProgressReportColumn[NumberOfColumns];
            for (int i = 0; i < NumberOfColumns; ++i)
                this.Columns[i] = new ProgressReportColumn();

            // Month titles use the current culture's month names.
            var dtf = CultureInfo.CurrentCulture.DateTimeFormat;
            // Only the year and month of the shifted date are used, so day clamping by AddMonths
            // does not matter. In January, for example, column 0 is November of the previous year.
            var periodMonth = MCalendar.Today.AddMonths(-2);
            this.Columns[0].PeriodBeginDate = new DateTime(periodMonth.Year, periodMonth.Month, 1);
            // The end is midnight on the month's last day: the 1st of the next month minus one
            // day, which gives 29 for February in a leap year.
            this.Columns[0].PeriodEndDate = this.Columns[0].PeriodBeginDate.AddMonths(1).AddDays(-1);
            this.Columns[0].PeriodTitle = dtf.GetMonthName(periodMonth.Month);

            periodMonth = MCalendar.Today.AddMonths(-1);
            this.Columns[1].PeriodBeginDate = new DateTime(periodMonth.Year, periodMonth.Month, 1);
            this.Columns[1].PeriodEndDate = this.Columns[1].PeriodBeginDate.AddMonths(1).AddDays(-1);
            this.Columns[1].PeriodTitle = dtf.GetMonthName(periodMonth.Month);

            periodMonth = MCalendar.Today;
            this.Columns[2].PeriodBeginDate = new DateTime(periodMonth.Year, periodMonth.Month, 1);
            this.Columns[2].PeriodEndDate = this.Columns[2].PeriodBeginDate.AddMonths(1).AddDays(-1);
            this.Columns[2].PeriodTitle = dtf.GetMonthName(periodMonth.Month);

            // Each week column is a seven-day range counted back from FirstDayOfThisWorkweek. If
            // the workweek starts on day D, columns 3, 4 and 5 cover D-14 to D-8, D-7 to D-1 and D
            // to D+6. These ranges overlap the month columns.
            this.Columns[3].PeriodBeginDate = MCalendar.FirstDayOfThisWorkweek.AddDays(-14);
            this.Columns[3].PeriodEndDate = this.Columns[3].PeriodBeginDate.AddDays(6);
            this.Columns[3].PeriodTitle = MCalendar.ToStringShort(this.Columns[3].PeriodBeginDate) + " - " + MCalendar.ToStringShort(this.Columns[3].PeriodEndDate);

            this.Columns[4].PeriodBeginDate = MCalendar.FirstDayOfThisWorkweek.AddDays(-7);
            this.Columns[4].PeriodEndDate = this.Columns[4].PeriodBeginDate.AddDays(6);
            this.Columns[4].PeriodTitle = MCalendar.ToStringShort(this.Columns[4].PeriodBeginDate) + " - " + MCalendar.ToStringShort(this.Columns[4].PeriodEndDate);

            this.Columns[5].PeriodBeginDate = MCalendar.FirstDayOfThisWorkweek;
            this.Columns[5].PeriodEndDate = this.Columns[5].PeriodBeginDate.AddDays(6);
            this.Columns[5].PeriodTitle = MCalendar.ToStringShort(this.Columns[5].PeriodBeginDate) + " - " + MCalendar.ToStringShort(this.Columns[5].PeriodEndDate);

            this.WobStats = new List<WobStats>();
            this.Journal = new List<WorkObject>[NumberOfColumns];
            // Only direct children of RootWob of type Area start a section; other root items are
            // not reported.
            foreach (WorkObject areaWob in from wob in AppCore.MemStore.RootWob.Items
                                           where wob.Type == WobType.Area
                                           select wob)
            {
                // Reset per area so each section starts at depth 0 whatever an earlier area left
                // behind.
                IndentLevel = 0;
                // The area row is always added, even when all its columns stay at zero.
                WobStats areaStats = new WobStats()
                { Wob = areaWob, RowIndentLevel = IndentLevel, TaskTimeDurationMinutes = new int[NumberOfColumns] };
                this.WobStats.Add(areaStats);
                // Only Pursuit and Ambition children produce rows; other item types under an area
                // are skipped.
                foreach (WorkObject wob in areaWob.Items)
                {
                    WobStats wobStatsRow = null;
                    switch (wob.Type)
                    {
                        case WobType.Pursuit:
                            // A pursuit directly under an area gets depth 1; a null result means
                            // it was filtered out.
                            wobStatsRow = this.ComputeProjectProgressReport(wob);
                            break;
                        case WobType.Ambition:
                            // The ambition is kept only if it is Available and either not done or
                            // its status changed on or after the start of column 0. An ambition
                            // completed before the earliest month shown is skipped.
                            if (wob.State == WobState.Available && (!wob.IsDone || wob.StatusChanged >= this.Columns[0].PeriodBeginDate))
                            {
                                // The row is added before its projects so that it precedes them in
                                // the list. The pre-increment puts it one level below the area and
                                // its projects one level further.
                                wobStatsRow = new WobStats()
                                {
                                    Wob = wob,
                                    RowIndentLevel = ++IndentLevel,
                                    TaskTimeDurationMinutes = new int[NumberOfColumns]
                                };
                                this.WobStats.Add(wobStatsRow);
                                bool atLeastOneProjectWithTaskTime = false;
                                foreach (WorkObject projectWob in from wb in wob.Items
                                                                  where wb.Type == WobType.Pursuit
                                                                  select wb)
                                {
                                    WobStats projectStats = this.ComputeProjectProgressReport(projectWob);
                                    if (projectStats != null)
                                    {
                                        // This is set for any project that returned a row,
                                        // including a project before Future that has zero minutes.
                                        atLeastOneProjectWithTaskTime = true;
                                        for (int i = 0; i < Columns.Length; ++i)
                                            wobStatsRow.TaskTimeDurationMinutes[i] += projectStats.TaskTimeDurationMinutes[i];
                                    }
                                }
                                // The ambition row is dropped when its status is Future or later
                                // and no child project kept a row. Setting wobStatsRow to null
                                // keeps it out of the area totals below.
                                if (wob.WorkPlanStatus >= WorkPlanItemStatus.Future && !atLeastOneProjectWithTaskTime)
                                {
                                    // This is a project without any progress that is deferred or is done:
                                    // We don't want to burden the report with a list of these projects.
                                    this.WobStats.Remove(wobStatsRow);
                                    wobStatsRow = null;
                                }
                                // Restores the depth for the next sibling.
                                --IndentLevel;
                            }
                            break;
                    }
                    // Adds the child row's minutes to the area. Only ambitions also feed
                    // TotalQuestTime, so pursuits placed directly under an area count toward the
                    // area but not toward quest time.
                    if (wobStatsRow != null)
                        for (int col = 0; col < Columns.Length; ++col)
                        {
                            areaStats.TaskTimeDurationMinutes[col] += wobStatsRow.TaskTimeDurationMinutes[col];
                            if (wob.Type == WobType.Ambition)
                                Columns[col].TotalQuestTime += wobStatsRow.TaskTimeDurationMinutes[col];
                        }
                }
                // AreasTouched counts the areas with any minutes in a column. For example, two
                // areas with 30 and 0 minutes in column 4 give 1.
                for (int col = 0; col < Columns.Length; ++col)
                {
                    if (areaStats.TaskTimeDurationMinutes[col] > 0)
                        Columns[col].AreasTouched += 1;
                }
            }
        }

        /// <summary>
        /// Builds the row for one pursuit and adds it to WobStats before its children, so it
        /// precedes its target rows. It returns the row with minutes summed from cards, lists and
        /// targets, or null when the project is filtered out. On return, IndentLevel is back at its
        /// entry value.
        /// </summary>
        private WobStats ComputeProjectProgressReport(WorkObject project)
        {
            // Returning here, before the increment, leaves IndentLevel unchanged for the caller.
            if (project.State != WobState.Available || (project.IsDone && project.StatusChanged < this.Columns[0].PeriodBeginDate))
                return null;

            WobStats projectStats = new WobStats()
            {
                Wob = project,
                RowIndentLevel = ++IndentLevel,
                TaskTimeDurationMinutes = new int[NumberOfColumns]
            };
            WobStats wobTargetStats;
            this.WobStats.Add(projectStats);
            foreach (WorkObject projectChild in project.Items)
            {
                // Cards directly under the project and cards one list down feed the project row;
                // each target gets its own row.
                switch (projectChild.Type)
                { // QUEST LIST PROGRESS REPORT
                    case WobType.Card:
                        this.ComputeCardProgressReport(projectChild, projectStats);
                        break;
                    // Only one level of list nesting is followed. Each item in the list is passed
                    // to ComputeCardProgressReport whatever its type.
                    case WobType.List: // List View or Implicit List...
                        foreach (WorkObject wobCard in projectChild.Items)
                            this.ComputeCardProgressReport(wobCard, projectStats);
                        break;
                    case WobType.Target: // Gradation View
                        // Targets use the same filter as projects: Available, and either not done
                        // or status changed on or after the start of column 0.
                        if (projectChild.State == WobState.Available && (!projectChild.IsDone || projectChild.StatusChanged >= this.Columns[0].PeriodBeginDate))
                        {
                            wobTargetStats = new WobStats()
                            {
                                Wob = projectChild,
                                RowIndentLevel = ++IndentLevel,
                                TaskTimeDurationMinutes = new int[NumberOfColumns]
                            };
                            this.WobStats.Add(wobTargetStats);
                            // Under a target, lists and cards are read the same way as under a
                            // project, and other types are ignored.
                            foreach (WobRelations itemWob in projectChild.Items)
                            {
                                switch (itemWob.Type)
                                {
                                    case WobType.List:
                                        foreach (WorkObject wobCard in itemWob.Items)
                                            this.ComputeCardProgressReport(wobCard, wobTargetStats);
                                        break;
                                    case WobType.Card:
                                        this.ComputeCardProgressReport((WorkObject)itemWob, wobTargetStats);
                                        break;
                                }
                            }
                            // Target minutes are rolled into the project only here, after all of
                            // the target's cards have been added.
                            bool atLeastOneTargetWithTaskTime = false;
                            for (int i = 0; i < Columns.Length; ++i)
                                if (wobTargetStats.TaskTimeDurationMinutes[i] > 0)
                                {
                                    atLeastOneTargetWithTaskTime = true;
                                    projectStats.TaskTimeDurationMinutes[i] += wobTargetStats.TaskTimeDurationMinutes[i];
                                }
                            // The target row is dropped if its status is Future or later and it
                            // has no minutes in any column. Because its minutes are all zero, it
                            // added nothing to the project.
                            if (projectChild.WorkPlanStatus >= WorkPlanItemStatus.Future && !atLeastOneTargetWithTaskTime)
                            {
                                // This is a 'milestone' in a project that is deferred or is done and has no task time entries:
                                // We don't want to burden the report with a list of these empty things...
                                this.WobStats.Remove(wobTargetStats);
                            }
                            --IndentLevel;
                        }
                        break;
                }
            }
            // Undoes the increment made when the project row was created.
            --IndentLevel;
            bool atLeastOneTaskTime = false;
            // A project before Future is always kept even with no minutes; a project at Future or
            // later needs minutes in at least one column.
            if (project.WorkPlanStatus < WorkPlanItemStatus.Future)
                atLeastOneTaskTime = true;
            else
                for (int i = 0; i < Columns.Length; ++i)
                    if (projectStats.TaskTimeDurationMinutes[i] > 0)
                    {
                        atLeastOneTaskTime = true;
                        break;
                    }
            if (!atLeastOneTaskTime)
            {
                // This is a project that is deferred or is done and has no task time entries:
                // We don't want to burden the report with a list of these empty things...
                this.WobStats.Remove(projectStats);
                // Returning null makes the caller add nothing and treat the project as having no
                // row.
                return null;
            }
            return projectStats;
        }


        /// <summary>
        /// Adds the duration of each Available, done TaskTime entry on the card to every column
        /// whose period contains its TaskDate, with both bounds inclusive. Month and week columns
        /// overlap, so a 45-minute entry dated in both the current month and the current week adds
        /// 45 to column 2 and to column 5. PlanPeriod, DueDate and other plan types add nothing.
        /// </summary>
        private void ComputeCardProgressReport(WorkObject card, WobStats wobStatsRow)
        {
            foreach (WobPlanItem plan in card.WorkPlan)
            {
                switch (plan.Type)
                {
                    case WorkPlanItemType.TaskTime:
                        for (int i = 0; i < Columns.Length; ++i)
                            if (plan.State == WorkPlanItemState.Available && plan.IsDone && this.Columns[i].PeriodBeginDate <= plan.TaskDate && plan.TaskDate <= this.Columns[i].PeriodEndDate)
                                wobStatsRow.TaskTimeDurationMinutes[i] += plan.TaskDurationMinutes;
                        break;
                    case WorkPlanItemType.PlanPeriod:
                        break;
                    case WorkPlanItemType.DueDate:
                        break;
                }
            }
        }
    }
}
