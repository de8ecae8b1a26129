/*
 * AssortmentItem wraps a WorkObject, and optionally one of its WobPlanItems, for display as a
 * card, list row or calendar entry. Most properties read straight through to Wob or WobPlanItem on
 * each access, so they show current state without being recomputed. Layout fields (canvas
 * position, grid cell, indent) and grouping fields (heading and seven sort keys) are assigned from
 * outside; SetGroupingTitleOrder sets all grouping fields in one call. WobPlanItem.Null marks the
 * absence of a plan item, and both constructors store it in place of null.
 * AssortmentItemLightweight carries only a wob, an icon and a title for the RelatedWobs list.
 */
using System;
using System.Collections.Generic;
using Pursuit.Cloud;

namespace Pursuit.Core
{



    public class AssortmentItemLightweight
    {
        public WorkObject Wob { get; set; }
        // Canvas
        public Object IconBitmap { get; set; } // System.Windows.Media.Imaging.BitmapImage
        public String Title { get; set; }
    }


    public class AssortmentItem
    {

        // Models

        public WorkObject Wob;
        public DragDropOutcome DragDropTargetStyle;
        public WobPlanItem WobPlanItem { get; set; }
        public List<AssortmentItemLightweight> RelatedWobs { get; set; }

        /// <summary>
        /// Returns the item itself, so a path expecting ListItemRef reaches the same object.
        /// </summary>
        public AssortmentItem ListItemRef { get { return this; } } // NodeItem, ListItemRef
        // Canvas

        public bool IsAddedToView { get; set; } = false;
        public bool IsRemovedFromView { get; set; } = false;
        /// <summary>
        /// An item counts as a ghost if it was removed from view, if its wob is deleted, or if its
        /// own plan item is deleted.
        /// </summary>
        public bool IsGhost { get { return IsRemovedFromView || Wob.State == WobState.Deleted || IsTaskTimeDeleted; } }

        public AssortmentItemStyle Style { get; set; }

        public double CanvasTop { get; set; } // Y coordinate on the Workspace canvas
        public double CanvasLeft { get; set; } // X coordinate on the Workspace canvas
        public double Height { get; set; } // pixels
        public double Width { get; set; } // pixels
        public int GridRow { get; set; }
        public int GridColumn { get; set; }
        public int GridRowSpan { get; set; }
        public int GridColumnSpan { get; set; }
        /// <summary>
        /// Each indent level adds 32 units, so level 2 gives 64.
        /// </summary>
        public Double IndentWidth { get { return IndentLevel * 32; } }
        public String Category { get; set; }
        /// <summary>
        /// Specifies the relative order of the category in the assortment.
        /// </summary>
        public Int32 CategoryOrder { get; set; }

        /// <summary>
        /// Specifies the heading for the grouping container this item is in. Useful for formatting of things like day headers or binder folder labels.
        /// </summary>
        public String GroupHeading { get; set; }


        public Int32 IndentLevel { get; set; }
        /// <summary>
        /// Joins the heading with only the first four sort keys. Unset keys print as -2147483648,
        /// for example "Mon|1|5|-2147483648|-2147483648".
        /// </summary>
        public String DebugGroupingValues
        {
            get
            {
                return GroupHeading + "|" + GroupSortOrder1.ToString() + "|" + GroupSortOrder2.ToString() + "|" + GroupSortOrder3.ToString() + "|" + GroupSortOrder4.ToString();
            }
        }
        public Boolean IsWobActionable { get { return Wob.IsActionable; } }
        public Boolean IsWobDone { get { return Wob.IsDone; } }
        public Boolean IsWobArchived { get { return Wob.State == WobState.Archived; } }
        public WobType WobType { get { return Wob.Type; } }
        public String Icon { get { return Pursuit.Core.Icon.GetSymbol(Wob.IconID); } }
        public String Title { get { return Wob.Title; } }
        public Boolean HasRelatedWobs { get { return RelatedWobs != null && RelatedWobs.Count > 0; } }
        public String Created { get { return MCalendar.ToStringUserFriendly(Wob.Created); } }
        public String Container { get { return Wob.Container.Title; } }
        public Boolean HighlightFlag { get { return Wob.IsHighlighted; } }
        public String CanvasHighlightsText { get { return Wob.CanvasHighlights; } }
        public Boolean HasCanvasHighlights { get { return Wob.CanvasHighlights != null && Wob.CanvasHighlights.Length > 0; } }
        /// <summary>
        /// Requires all three: the wob allows task times, its due item is not WobPlanItem.Null, and
        /// that due item is not done.
        /// </summary>
        public Boolean HasNextDue { get { return Wob.CanHaveTaskTime() && Wob.DueDateItem != WobPlanItem.Null && !Wob.DueDateItem.IsDone; } }
        public String NextDueText
        {
            get
            {
                if (!Wob.CanHaveTaskTime()) { return ""; }
                return Wob.DueDateItem.DisplayValueString;
            }
        } //  next planned due date
        /// <summary>
        /// The future-or-done test runs first, so a done item that is past still yields 0.
        /// Otherwise past gives 3, today gives 2 and any remaining case gives 1.
        /// </summary>
        public Int32 NextDueStage
        {
            get
            {
                if (Wob.DueDateItem.IsFuture || Wob.DueDateItem.IsDone) { return 0; }
                else if (Wob.DueDateItem.IsPast) return 3;
                else if (Wob.DueDateItem.IsToday) return 2;
                else return 1;
            }
        }
        public Boolean HasWobCheckBox { get { return Wob.IsActionable; } }
        public String WobCheckBoxSymbol { get { return Pursuit.Core.Icon.GetSymbol(IconID.StatusDone); } }

        public Boolean IsActionable { get { return Wob.IsActionable; } }

        /// <summary>
        /// Depends on NextActText rather than on WobPlanItem, so this can differ from
        /// HasWorkPlanItem.
        /// </summary>
        public Boolean HasPlanItem { get { return NextActText != ""; } }
        public String NextActText
        {
            get
            {
                // Shows the wob's next task unless there is none or it is this item's own plan
                // item. It then falls back to the plan period under the same exclusion, and
                // otherwise returns "". For example, an item built for the next task itself shows
                // the plan period text instead.
                if (Wob.NextTaskItem == WobPlanItem.Null || (this.WobPlanItem != WobPlanItem.Null && this.WobPlanItem == Wob.NextTaskItem))
                {
                    if (Wob.PlanPeriodItem == WobPlanItem.Null || (this.WobPlanItem != WobPlanItem.Null && this.WobPlanItem == Wob.PlanPeriodItem))
                    {
                        return "";
                    }
                    else
                    {
                        return Wob.PlanPeriodItem.DisplayValueString;
                    }
                }
                else
                {
                    return Wob.NextTaskItem.DisplayValueString;
                }
            }
        }

        public Boolean HasWorkPlanItem { get { return this.WobPlanItem != WobPlanItem.Null; } }
        /// <summary>
        /// TaskTime plan items get the task-time symbol; every other type gets the due-date symbol.
        /// </summary>
        public String PlanItemSymbol { get { return Pursuit.Core.Icon.GetSymbol(this.WobPlanItem.Type == WorkPlanItemType.TaskTime ? IconID.WorkPlanTaskTime : IconID.WorkPlanDueDate); } }
        /// <summary>
        /// Assignments are ignored. The value changes only through the plan item, for example via
        /// ToggleDone.
        /// </summary>
        public Boolean IsTaskTimeDone { get { return this.WobPlanItem != WobPlanItem.Null && this.WobPlanItem.IsDone; } set { } }
        /// <summary>
        /// Missed means the plan item is inactive but not done.
        /// </summary>
        public Boolean IsTaskTimeMissed { get { return this.WobPlanItem != WobPlanItem.Null && this.WobPlanItem.IsInactive && !this.WobPlanItem.IsDone; } }
        public Boolean IsTaskTimeDeleted { get { return this.WobPlanItem != WobPlanItem.Null && this.WobPlanItem.State == WorkPlanItemState.Deleted; } }
        public JournalItemEffectiveness JournalItemEffectiveness { get { return this.WobPlanItem.JournalEntryEffectiveness; } }
        public String JournalEntryEffectiveness
        {
            get
            {

                // Each of the four known effectiveness values maps to its own symbol; any other
                // value falls through to "?".
                switch (this.WobPlanItem.JournalEntryEffectiveness)
                {
                    case JournalItemEffectiveness.NoEntry:
                        return "❔";
                    case JournalItemEffectiveness.Retrogressed:
                        return "👎";
                    case JournalItemEffectiveness.Satisfied:
                        return "👍";
                    case JournalItemEffectiveness.Proud:
                        return "✌";
                }
                return "?";
            }
        }
        public Object JournalEntryEffectivenessColor { get; set; }
        /// <summary>
        /// Sort keys are Int64 but default to Int32.MinValue, which is below every Int32 key a
        /// caller might set.
        /// </summary>
        public Int64 GroupSortOrder1 { get; set; } = Int32.MinValue;
        public Int64 GroupSortOrder2 { get; set; } = Int32.MinValue;
        public Int64 GroupSortOrder3 { get; set; } = Int32.MinValue;
        public Int64 GroupSortOrder4 { get; set; } = Int32.MinValue;
        public Int64 GroupSortOrder5 { get; set; } = Int32.MinValue;
        public Int64 GroupSortOrder6 { get; set; } = Int32.MinValue;
        public Int64 GroupSortOrder7 { get; set; } = Int32.MinValue;

        /// <summary>
        /// Items built this way have no plan item.
        /// </summary>
        public AssortmentItem(WorkObject wob, AssortmentItemStyle style = AssortmentItemStyle.Card)
        {
            Wob = wob;
            Style = style;
            WobPlanItem = WobPlanItem.Null;
        }
        /// <summary>
        /// Style is not assigned here and keeps the enum's default value. A null plan item is
        /// replaced by WobPlanItem.Null.
        /// </summary>
        public AssortmentItem(WorkObject wob, WobPlanItem wobPlanItem)
        {
            Wob = wob;
            WobPlanItem = wobPlanItem ?? WobPlanItem.Null;
        }

        /// <summary>
        /// Appends "|" and the plan item when one is present, otherwise a single space.
        /// </summary>
        public override string ToString()
        {
            return Wob.ToString() + (HasWorkPlanItem ? "|" + this.WobPlanItem.ToString() : " ");
        }

        /// <summary>
        /// Does nothing when the item has no plan item; the wob itself is not toggled.
        /// </summary>
        public void ToggleDone()
        {
            if (HasWorkPlanItem)
            {
                this.WobPlanItem.ToggleDone();
            }
        }

        /// <summary>
        /// Every key not passed is reset to Int32.MinValue, so values from an earlier call do not
        /// carry over.
        /// </summary>
        internal void SetGroupingTitleOrder(String groupTitle, Int64 groupOrder1 = Int32.MinValue, Int64 groupOrder2 = Int32.MinValue, Int64 groupOrder3 = Int32.MinValue, Int64 groupOrder4 = Int32.MinValue, Int64 groupOrder5 = Int32.MinValue, Int64 groupOrder6 = Int32.MinValue, Int64 groupOrder7 = Int32.MinValue)
        {
            GroupHeading = groupTitle;
            GroupSortOrder1 = groupOrder1;
            GroupSortOrder2 = groupOrder2;
            GroupSortOrder3 = groupOrder3;
            GroupSortOrder4 = groupOrder4;
            GroupSortOrder5 = groupOrder5;
            GroupSortOrder6 = groupOrder6;
            GroupSortOrder7 = groupOrder7;
        }

        // available GUI resources
        public static Object DueDateIconBitmap { get; set; } // System.Windows.Media.Imaging.BitmapImage
        /// <summary>
        /// Static and shared by all items. Each stays null until assigned, and PlanIconBitmap
        /// returns whatever is stored at the time.
        /// </summary>
        public static Object TaskTimeIconBitmap { get; set; } // System.Windows.Media.Imaging.BitmapImage
        public static Object QueuedIconBitmap { get; set; } // System.Windows.Media.Imaging.BitmapImage
        public static Object DeferredIconBitmap { get; set; } // System.Windows.Media.Imaging.BitmapImage
        public static Object DoneIconBitmap { get; set; } // System.Windows.Media.Imaging.BitmapImage
        public static Object WorkPlanIconBitmap { get; set; } // System.Windows.Media.Imaging.BitmapImage

        public Object Margin { get; set; } // System.Windows.Thickness
        public Object IconBitmap { get; set; } // System.Windows.Media.Imaging.BitmapImage
        /// <summary>
        /// Card and CalendarItem styles hide the generic card and list icons, since those add
        /// nothing to the title. The heading-like styles listed below always show the icon,
        /// whatever it is.
        /// </summary>
        public Boolean ShowIcon
        {
            get
            {
                return
                    ((Style == AssortmentItemStyle.Card || Style == AssortmentItemStyle.CalendarItem)
                    && !(Wob.IconID == IconID.Card
                        || Wob.IconID == IconID.TaskCard
                        || Wob.IconID == IconID.List
                        || Wob.IconID == IconID.TaskList
                    ))
                    ||
                    (
                    Style == AssortmentItemStyle.TitleCard
                    || Style == AssortmentItemStyle.Section
                    || Style == AssortmentItemStyle.BigPictureQuest
                    || Style == AssortmentItemStyle.BigPictureGoal
                    || Style == AssortmentItemStyle.ProjectDrawerQuest
                    || Style == AssortmentItemStyle.ProjectDrawerGoal
                    )
                ;
            }
        }
        /// <summary>
        /// Follows the same next-task test as NextActText. If another next task exists, the
        /// task-time bitmap is used; otherwise done wobs get the done bitmap and wobs with a plan
        /// period get the work-plan bitmap. Deferral is checked before actionability, so a deferred
        /// actionable wob shows the deferred bitmap. A wob that is neither returns null.
        /// </summary>
        public Object PlanIconBitmap
        {
            get
            {
                if (Wob.NextTaskItem == WobPlanItem.Null ||
                    (this.WobPlanItem != WobPlanItem.Null && this.WobPlanItem == Wob.NextTaskItem))
                {
                    if (!Wob.IsDone)
                    {
                        if (Wob.PlanPeriodItem == WobPlanItem.Null)
                        {
                            return (Wob.IsDeferred ? AssortmentItem.DeferredIconBitmap : (Wob.IsActionable ? AssortmentItem.QueuedIconBitmap : null));
                        }
                        else
                        {
                            return AssortmentItem.WorkPlanIconBitmap;
                        }
                    }
                    else
                    {
                        return AssortmentItem.DoneIconBitmap;
                    }
                }
                else
                {
                    return AssortmentItem.TaskTimeIconBitmap;
                }
            }
        }
    }
}
