/*
 * Holds a work object's type, its workflow flags (actionable, deferred, done, highlighted), the
 * icon derived from them and the time the status last changed. It also moves these between memory
 * and the local database record. Constructors build this state from a type, from another instance
 * or from a database row, UpdateWobFromDB refreshes it, and FlushToDbWob writes it back, keeping
 * UTC in the record and local time in memory. The Toggle and Set methods change flags, usually
 * recompute the icon, stamp StatusChanged and call SetWobChangedFlag so the change is picked up
 * when saving. For Ambition and Pursuit, the Status property derives a seven-value status from the
 * flags plus the archived state, SetStatus maps a status back onto them, and StatusString
 * translates it to per-type labels.
 */
using System;
using System.Collections.Generic;

using Pursuit.Cloud;
using Pursuit.Common;
using Pursuit.Core;

namespace Pursuit.Core {
	public class WobTypes : WorkObjectState
	{
		public WobType Type { get; private set; }
		public bool IsActionable { get; private set; }
		public bool IsDeferred { get; private set; }
		public bool IsDone { get; private set; }

		/// <summary>
		/// True when either flag is set, so the NotStarted pattern (deferred but not actionable)
		/// also qualifies.
		/// </summary>
		public bool CanHaveTargetDates {
			get { return (this.IsActionable || this.IsDeferred); }
		}

		/// <summary>
		/// Local time of the last flag change; FlushToDbWob stores it as UTC and the database paths
		/// convert it back to local time.
		/// </summary>
		public DateTime StatusChanged { get; private set; }
		public bool IsHighlighted  { get; private set; }
		public IconID IconID { get; private set; }
		public string DisplayStatusSymbol;

		/// <summary>
		/// Builds a one-line summary with parts joined by ' • '. Actionable objects begin with the
		/// done, deferred or in-progress label, checked in that order, plus 'since' StatusChanged.
		/// Then come Archived, Deleted or Updated with the Updated time, then Created, with '(not
		/// yet)' appended directly for ghosts, then the ID. Example: an actionable, deferred, not
		/// done object gives '&lt;deferred label&gt; since … • Updated … • Created … • ID …'.
		/// </summary>
		public string StatusSummary { get {
				string summary = "";
				if (this.IsActionable) {
					summary = (this.IsDone)
						? Icon.GetLabel(IconID.StatusDone)
						: (this.IsDeferred)
						? Icon.GetLabel(IconID.StatusDeferred)
						: Icon.GetLabel(IconID.StatusInProgress);
					summary += $" since {this.StatusChanged.ToStringUserFriendly()} • ";
				}
				summary += (
					((this.State == WobState.Archived) ? "Archived " :
						((this.State == WobState.Deleted) ? "Deleted " : "Updated "))
					+ this.Updated.ToStringUserFriendly());
				summary += $" • Created {this.Created.ToStringUserFriendly()}{((this.State == WobState.Ghost) ? "(not yet)":"")}";
				summary += $" • ID {ID.ToString()}";
				return summary;
			}
		}


		/* CONSTRUCTORS */

		internal WobTypes(WobType wobType)
		{
			this.Type = wobType;
			// Ambition, Pursuit, Target, List and Card start actionable and all other types do
			// not; the flag also picks the icon variant for Pursuit, Target, List and Card.
			this.IsActionable = (this.Type == WobType.Ambition || this.Type == WobType.Pursuit || this.Type == WobType.Target || this.Type == WobType.List || this.Type == WobType.Card);
			this.StatusChanged = DateTime.Now;
			this.IsDeferred = false;
			this.IsDone = false;
			this.IsHighlighted = false;
			this.IconID = GetIconIDForType(this.Type, this.IsActionable);
		}

		/// <summary>
		/// Copies type, actionable flag, highlight and icon from another instance, but starts with
		/// done and deferred cleared and StatusChanged set to now. The base part is built by its
		/// parameterless constructor, so base state is not copied by this constructor.
		/// </summary>
		internal WobTypes(WobTypes thatHeader)
		{
			this.Type = thatHeader.Type;
			this.IsActionable = thatHeader.IsActionable;
			this.StatusChanged = DateTime.Now;
			this.IsDone = false;
			this.IsDeferred = false;
			this.IsHighlighted = thatHeader.IsHighlighted;
			this.IconID = thatHeader.IconID;
		}


		/* STANDARD FUNCTIONS AND OVERRIDES */

		internal WobTypes(Pursuit.Core.LocalDBSchema.LocalWob dbWob)
			: base(dbWob) {
			this.Type = dbWob.Type;
			this.IsActionable = dbWob.IsActionable;
			// The record holds UTC; converting to local time here pairs with ToUniversalTime in
			// FlushToDbWob.
			this.StatusChanged = dbWob.StatusChangedDate.ToLocalTime();
			this.IsDeferred = dbWob.IsDeferred;
			this.IsDone = dbWob.IsDone;
			this.IsHighlighted = dbWob.IsHighlighted;
			// Cards keep the icon stored in StickerID; every other type takes the icon derived
			// from its type and actionable flag.
			this.IconID = (this.Type == WobType.Card)
				? (IconID)dbWob.StickerID
				: GetIconIDForType(this.Type, this.IsActionable);
		}

		internal override void UpdateWobFromDB(Pursuit.Core.LocalDBSchema.LocalWob dbWob) {
			base.UpdateWobFromDB(dbWob);
			this.Type = dbWob.Type;
			this.IsActionable = dbWob.IsActionable;
			this.StatusChanged = dbWob.StatusChangedDate.ToLocalTime();
			this.IsDeferred = dbWob.IsDeferred;
			this.IsDone = dbWob.IsDone;
			this.IsHighlighted = dbWob.IsHighlighted;
			// Unlike the row constructor, this casts StickerID to the icon for every type, not
			// only for cards.
			this.IconID = (IconID)dbWob.StickerID;
		}

		internal override Pursuit.Core.LocalDBSchema.LocalWob FlushToDbWob()
		{
			var dbWob = base.FlushToDbWob();
			dbWob.Type = this.Type;
			dbWob.IsActionable = this.IsActionable;
			dbWob.StatusChangedDate = this.StatusChanged.ToUniversalTime();
			dbWob.IsDeferred = this.IsDeferred;
			dbWob.IsDone = this.IsDone;
			dbWob.IsHighlighted = this.IsHighlighted;
			// IsImportant is written as a copy of IsHighlighted, so this method always gives both
			// columns the same value.
			dbWob.IsImportant = this.IsHighlighted;
			// Stores the icon enum as its integer value, which the row constructor and
			// UpdateWobFromDB cast back.
			dbWob.StickerID = (int)this.IconID;
			return dbWob;
		}

		internal override void ConfirmWobFlushedToDB(Pursuit.Core.LocalDBSchema.LocalWob dbWob)
		{
			base.ConfirmWobFlushedToDB(dbWob);
		}


		/* STANDARD METHODS */

		public bool IsImportantHighlightType() { return (this.Type == WobType.Target || this.Type == WobType.List || this.Type == WobType.Card); }
		/// <summary>
		/// Ambition starts actionable but is not in this set, so ToggleActionable and SetActionable
		/// throw for it, while SetStatus can still change its flag.
		/// </summary>
		public bool IsActionableToggleType() { return (this.Type == WobType.Pursuit || this.Type == WobType.List || this.Type == WobType.Target || this.Type == WobType.Card); }

		/// <summary>
		/// Recomputes the icon for the new type using the current actionable flag, so any icon set
		/// by SetStyle or loaded for a card is replaced. StatusChanged is not touched, and nothing
		/// happens when the type is unchanged.
		/// </summary>
		public virtual void ConvertType(WobType newType)
		{
			if (this.Type != newType) {
				this.Type = newType;
				this.IconID = GetIconIDForType(this.Type, this.IsActionable);
				this.SetWobChangedFlag();
			}
		}

		public void ToggleActionable()
		{
			if (!this.IsActionableToggleType())
				throw new Exception("Cannot toggle Actionable flag for type " + this.Type.ToString());

			// Deferred is cleared when actionable goes off; otherwise the object would read as
			// NotStarted after this toggle.
			this.IsActionable = !this.IsActionable;
			if (!this.IsActionable)
				this.IsDeferred = false;
			this.IconID = GetIconIDForType(this.Type, this.IsActionable);
			this.StatusChanged = DateTime.Now;
			this.SetWobChangedFlag();
		}

		public void ToggleDeferred()
		{
			// Allowed when the object is already actionable or its type can become actionable. The
			// toggle then forces actionable on, so a non-actionable, unarchived Pursuit toggled
			// here becomes Paused.
			if (!this.IsActionable && !this.IsActionableToggleType())
				throw new Exception("Cannot toggle Deferred flag for type" + this.Type.ToString());

			this.IsActionable = true;
			this.IsDeferred = !this.IsDeferred;
			this.IconID = GetIconIDForType(this.Type, this.IsActionable);
			this.StatusChanged = DateTime.Now;
			this.SetWobChangedFlag();
		}

		public void SetActionable(Boolean actionableState)
		{
			if (!this.IsActionableToggleType())
				throw new Exception("Cannot toggle Actionable flag for type " + this.Type.ToString());

			// Turning actionable on also sets deferred, and turning it off clears deferred, so
			// SetActionable(true) on an unarchived object yields Paused, not Pursuing.
			this.IsActionable = actionableState;
			if (!this.IsActionable)
				this.IsDeferred = false;
			else
				this.IsDeferred = true;
			this.IconID = GetIconIDForType(this.Type, this.IsActionable);
			this.StatusChanged = DateTime.Now;
			this.SetWobChangedFlag();
		}

		public void SetDeferred(Boolean deferredState)
		{
			// Requires actionable; unlike ToggleDeferred, it never turns actionable on and leaves
			// the icon unchanged.
			if (!this.IsActionable)
				throw new Exception("Setting vlaue for IsDeferred not allowed when wob is not actionable");

			this.IsDeferred = deferredState;
			this.StatusChanged = DateTime.Now;
			this.SetWobChangedFlag();
		}

		public void SetDone(Boolean doneState)
		{
			// The icon is not recomputed because GetIconIDForType depends only on the type and the
			// actionable flag.
			if (!this.IsActionable)
				throw new Exception("Cannot toggle Done flag when wob is not actionable");
			this.IsDone = doneState;
			this.StatusChanged = DateTime.Now;
			this.SetWobChangedFlag();
		}

		/// <summary>
		/// Each case sets the three flags and the archived state to the pattern that the Status
		/// getter reads back as that status, recording whether anything actually changed. Only when
		/// something changed are the icon, StatusChanged and the changed flag updated, so
		/// requesting the current status again does nothing. Only Pursuit and Ambition are
		/// accepted.
		/// </summary>
		public void SetStatus(Status newStatus)
		{
			if (this.Type != WobType.Pursuit && this.Type != WobType.Ambition)
				throw new Exception("SetStatus(Status) requested for a WorkflowObject of type " + this.Type.ToString());

			bool isStatusChanged = false;
			switch (newStatus) {
				case Status.NoPlan:
					if (this.IsActionable) {
						this.IsActionable = false;
						isStatusChanged = true;
					}
					if (this.IsDeferred) {
						this.IsDeferred = false;
						isStatusChanged = true;
					}
					if (this.IsDone) {
						this.IsDone = false;
						isStatusChanged = true;
					}
					// base.SetState calls the WorkObjectState implementation directly, so the
					// child checks in the WorkObject override of SetState do not run for
					// status-driven archiving or unarchiving.
					if (this.IsArchived) {   
						base.SetState(WobState.Available);
						isStatusChanged = true;
					}
					break;
				// NotStarted is the only pattern with deferred set while actionable is off.
				case Status.NotStarted:
					if (this.IsActionable) {
						this.IsActionable = false;
						isStatusChanged = true;
					}
					if (!this.IsDeferred) {
						this.IsDeferred = true;
						isStatusChanged = true;
					}
					if (this.IsDone) {
						this.IsDone = false;
						isStatusChanged = true;
					}
					if (this.IsArchived) {
						base.SetState(WobState.Available);
						isStatusChanged = true;
					}
					break;
				case Status.Pursuing:
					if (!this.IsActionable) {
						this.IsActionable = true;
						isStatusChanged = true;
					}
					if (this.IsDeferred) {
						this.IsDeferred = false;
						isStatusChanged = true;
					}
					if (this.IsDone) {
						this.IsDone = false;
						isStatusChanged = true;
					}
					if (this.IsArchived) {
						base.SetState(WobState.Available);
						isStatusChanged = true;
					}
					break;
				case Status.Paused:
					if (!this.IsActionable) {
						this.IsActionable = true;
						isStatusChanged = true;
					}
					if (!this.IsDeferred) {
						this.IsDeferred = true;
						isStatusChanged = true;
					}
					if (this.IsDone) {
						this.IsDone = false;
						isStatusChanged = true;
					}
					if (this.IsArchived) {
						base.SetState(WobState.Available);
						isStatusChanged = true;
					}
					break;
				case Status.Accomplished:
					if (!this.IsActionable) {
						this.IsActionable = true;
						isStatusChanged = true;
					}
					if (this.IsDeferred) {
						this.IsDeferred = false;
						isStatusChanged = true;
					}
					if (!this.IsDone) {
						this.IsDone = true;
						isStatusChanged = true;
					}
					// Only an available object is moved to Archived; an object in any other state
					// keeps it.
					if (this.IsAvailable) {
						base.SetState(WobState.Archived);
						isStatusChanged = true;
					}
					break;
				// Abandoned differs from Accomplished only by leaving done false, which is how the
				// getter tells an archived actionable object's two outcomes apart.
				case Status.Abandoned:
					if (!this.IsActionable) {
						this.IsActionable = true;
						isStatusChanged = true;
					}
					if (this.IsDeferred) {
						this.IsDeferred = false;
						isStatusChanged = true;
					}
					if (this.IsDone) {
						this.IsDone = false;
						isStatusChanged = true;
					}
					if (this.IsAvailable) {
						base.SetState(WobState.Archived);
						isStatusChanged = true;
					}
					break;
				// The Archived status is the non-actionable archived pattern, with all three flags
				// cleared.
				case Status.Archived:
					if (this.IsActionable) {
						this.IsActionable = false;
						isStatusChanged = true;
					}
					if (this.IsDeferred) {
						this.IsDeferred = false;
						isStatusChanged = true;
					}
					if (this.IsDone) {
						this.IsDone = false;
						isStatusChanged = true;
					}
					if (this.IsAvailable) {
						base.SetState(WobState.Archived);
						isStatusChanged = true;
					}
					break;
			}
			if (isStatusChanged) {
				this.IconID = GetIconIDForType(this.Type, this.IsActionable);
				this.StatusChanged = DateTime.Now;
				this.SetWobChangedFlag();
			}
		}

		/// <summary>
		/// The getter checks actionable first, then archived, then done (for archived objects) or
		/// deferred (for unarchived ones). Example: actionable, not archived and deferred gives
		/// Paused; not actionable and archived gives Archived whatever the other flags. Done is
		/// read only for archived actionable objects, so an unarchived done object reads Pursuing
		/// or Paused.
		/// </summary>
		public Status Status
		{
			get {
				return (this.IsActionable)
					? ((this.IsArchived)
						? ((this.IsDone)
							? Status.Accomplished : Status.Abandoned)
						: ((this.IsDeferred)
							? Status.Paused : Status.Pursuing))
					: ((this.IsArchived)
						? Status.Archived 
							: ((this.IsDeferred)
							? Status.NotStarted : Status.NoPlan));
			}
		}

		/// <summary>
		/// Maps each Status to a type-specific label and back; Planning, Abandoned and Archived are
		/// shared by both types. The setter routes every label through SetStatus and throws for
		/// unknown text or for any other type.
		/// </summary>
		public string StatusString
		{
			get {
				switch (this.Type) {
					case WobType.Ambition:
						switch (this.Status) {
							case Status.NoPlan: return "Dreaming";
							case Status.NotStarted: return "Planning";
							case Status.Pursuing: return "Pursuing";
							case Status.Paused: return "Paused";
							case Status.Accomplished: return "Fulfilled";
							case Status.Abandoned : return "Abandoned";
							case Status.Archived: return "Archived";
							default: throw new Exception("Unmapped PursuitStatus value: " + this.Status.ToString());
						}
					case WobType.Pursuit:
						switch (this.Status) {
							case Status.NoPlan: return "Ad Hoc";
							case Status.NotStarted: return "Planning";
							case Status.Pursuing: return "In Progress";
							case Status.Paused: return "On Hold";
							case Status.Accomplished: return "Accomplished";
							case Status.Abandoned: return "Abandoned";
							case Status.Archived: return "Archived";
							default: throw new Exception("Unmapped PursuitStatus value: " + this.Status.ToString());
						}
					default:
						throw new Exception("StatusString propery is not applicable for " + this.Type.ToString());
				}
			}
			set {
				switch (this.Type) {
					case WobType.Ambition:
						switch (value) {
							case "Dreaming": this.SetStatus(Status.NoPlan); break;
							case "Planning": this.SetStatus(Status.NotStarted); break;
							case "Pursuing": this.SetStatus(Status.Pursuing); break;
							case "Paused": this.SetStatus(Status.Paused); break;
							case "Fulfilled": this.SetStatus(Status.Accomplished); break;
							case "Abandoned": this.SetStatus(Status.Abandoned); break;
							case "Archived": this.SetStatus(Status.Archived); break;
							default: throw new Exception("Unmapped StatusString value: " + value);
						}
						break;
					case WobType.Pursuit:
						switch (value) {
							case "Ad Hoc": this.SetStatus(Status.NoPlan); break;
							case "Planning": this.SetStatus(Status.NotStarted); break;
							case "In Progress": this.SetStatus(Status.Pursuing); break;
							case "On Hold": this.SetStatus(Status.Paused); break;
							case "Accomplished": this.SetStatus(Status.Accomplished); break;
							case "Abandoned": this.SetStatus(Status.Abandoned); break;
							case "Archived": this.SetStatus(Status.Archived); break;
							default: throw new Exception("Unmapped StatusString value: " + value);
						}
						break;
					default:
						throw new Exception("StatusString propery is not applicable for " + this.Type.ToString());
				}
			}
		}

		public List<String> GetStatusStringValues()
		{
			return GetStatusStringValues(this.Type);
		}

		/// <summary>
		/// Returns a new list on each call, ordered like the Status cases from NoPlan to Archived,
		/// holding exactly the labels the StatusString setter accepts for that type.
		/// </summary>
		public static List<String> GetStatusStringValues(WobType wobType)
		{
			switch (wobType) {
				case WobType.Ambition:
					return new List<String>() { "Dreaming", "Planning", "Pursuing", "Paused", "Fulfilled", "Abandoned", "Archived" };
				case WobType.Pursuit:
					return new List<String>() { "Ad Hoc", "Planning", "In Progress", "On Hold", "Accomplished", "Abandoned", "Archived" };
				default: throw new Exception("StatusString propery is not applicable for " + wobType.ToString());
			}
		}

		/// <summary>
		/// Sets an icon without touching StatusChanged. A later ConvertType, ToggleActionable,
		/// ToggleDeferred, SetActionable or effective SetStatus recomputes the icon from the type
		/// and discards this choice.
		/// </summary>
		public void SetStyle(IconID iconId)
		{
			this.IconID = iconId;
			this.SetWobChangedFlag();
		}

		public void SetHighlighted(bool value)
		{
			this.IsHighlighted = value;
			this.SetWobChangedFlag();
		}

		/// <summary>
		/// Pursuit, Target, List and Card have separate actionable and non-actionable icons, other
		/// listed types ignore the flag, Root maps to Unknown, and any unlisted type throws.
		/// </summary>
		public static IconID GetIconIDForType(WobType wobType, bool isActionable)
		{
			if (wobType == WobType.Root) {
				return IconID.Unknown;
			} else if (wobType == WobType.Area) {
				return IconID.Area;
			} else if (wobType == WobType.Desire) {
				return IconID.Desire;
			} else if (wobType == WobType.Ambition) {
				return IconID.Ambition;
			} else if (wobType == WobType.Pursuit) {
				return (isActionable)
					? IconID.Pursuit : IconID.Folder;
			} else if (wobType == WobType.Target) {
				return (isActionable)
					? IconID.SubTarget : IconID.SubFolder;
			} else if (wobType == WobType.List) {
				return (isActionable)
					? IconID.TaskList : IconID.List;
			} else if (wobType == WobType.Tag) {
				return IconID.Tag;
			} else if (wobType == WobType.Context) {
				return IconID.Context;
			} else if (wobType == WobType.Person) {
				return IconID.Person;
			} else if (wobType == WobType.Card) {
				return (isActionable)
					? IconID.TaskCard : IconID.Card;
			} else
				throw new Exception("Icon not specified for WorkObjectType: " + wobType.ToString());
		}

		/// <summary>
		/// Follows GetIconIDForType but returns labels through Icon.GetLabel, except for Root,
		/// which gets fixed text. isActionable defaults to false, which gives the non-actionable
		/// label.
		/// </summary>
		public static string GetLabelForType(WobType wobType, bool isActionable = false)
		{
			if (wobType == WobType.Root) {
				return "Root";
			} else if (wobType == WobType.Area) {
				return Icon.GetLabel(IconID.Area);
			} else if (wobType == WobType.Desire) {
				return Icon.GetLabel(IconID.Desire);
			} else if (wobType == WobType.Ambition) {
				return Icon.GetLabel(IconID.Ambition);
			} else if (wobType == WobType.Pursuit) {
				return (isActionable)
					? Icon.GetLabel(IconID.Pursuit) : Icon.GetLabel(IconID.Folder);
			} else if (wobType == WobType.Target) {
				return (isActionable)
					? Icon.GetLabel(IconID.SubTarget) : Icon.GetLabel(IconID.SubFolder);
			} else if (wobType == WobType.List) {
				return (isActionable)
					? Icon.GetLabel(IconID.TaskList) : Icon.GetLabel(IconID.List);
			} else if (wobType == WobType.Tag) {
				return Icon.GetLabel(IconID.Tag);
			} else if (wobType == WobType.Context) {
				return Icon.GetLabel(IconID.Context);
			} else if (wobType == WobType.Person) {
				return  Icon.GetLabel(IconID.Person);
			} else if (wobType == WobType.Card) {
				return (isActionable)
					? Icon.GetLabel(IconID.TaskCard) :  Icon.GetLabel(IconID.Card);
			} else
				throw new Exception("Label not specified for WorkObjectType: " + wobType.ToString());
		}

	} // class WobTypes

} // namespace
