/*
 * Adds a title, highlight text and a lazily loaded list of clips to the WobTypes base, copying the
 * title and highlights to and from the LocalWob database record. Clips are loaded on demand
 * through the memory store and dropped by ReleaseCanvas after a save. Edits set
 * UnsavedCanvasChanges, which also marks the whole wob changed. FlushCanvas returns only the
 * changed clips, and ConfirmCanvasFlushedToDB clears the flags once they are written.
 */
using System;
using System.Collections.Generic;
using Pursuit;
using Pursuit.Core;
using Pursuit.Core.LocalDBSchema;

namespace Pursuit.Core
{
  public class WobCanvas : WobTypes
  {
    public string Title { get; private set; }
    public string CanvasHighlights { get; set; }

    public List<Clip> Canvas { get; private set; }
    public bool IsCanvasLoaded { get; private set; }
    public bool UnsavedCanvasChanges { get; private set; }

    internal WobCanvas(WobType wobType) : base(wobType)
    {
      this.InitializeInstanceAttributes();
      // The root always gets the fixed workspace label.
      Title = wobType == WobType.Root ? MemStore.RootWobUILabel : "";
      CanvasHighlights = "";
    }

    /// <summary>
    /// A copy takes only the title; highlights start empty and clips are not copied.
    /// </summary>
    internal WobCanvas(WobCanvas thatCanvas) : base(thatCanvas)
    {
      this.InitializeInstanceAttributes();
      this.Title = thatCanvas.Title;
      this.CanvasHighlights = "";
    }

    internal WobCanvas(LocalWob dbWob) : base(dbWob)
    {
      this.InitializeInstanceAttributes();
      this.Title = dbWob.Title;
      this.CanvasHighlights = dbWob.CanvasHighlights;
    }

    void InitializeInstanceAttributes(DateTime? planUpdated=null)
    {
      this.Canvas = new List<Clip>();
      this.IsCanvasLoaded = false;
      this.UnsavedCanvasChanges = false;
    }

    internal override void UpdateWobFromDB(LocalWob dbWob)
    {
      base.UpdateWobFromDB(dbWob);
      this.Title = dbWob.Title;
      this.CanvasHighlights = dbWob.CanvasHighlights;
    }

    // Create Wob database object from this WorkObject
    internal override LocalWob FlushToDbWob()
    {
      LocalWob dbWob = base.FlushToDbWob();
      dbWob.Title = this.Title;
      dbWob.CanvasHighlights = this.CanvasHighlights;
      return dbWob;
    }

    internal override void ConfirmWobFlushedToDB(LocalWob dbWob)
    {
      base.ConfirmWobFlushedToDB(dbWob);
    }

    internal void LoadCanvasFromDB(List<LocalWobClip> dbClips)
    {
      foreach(LocalWobClip dbClip in dbClips)
				this.AddClip(new Clip(dbClip));
    }

    protected void LoadClipFromDB(LocalWobClip dbClip)
    {
			this.AddClip(new Clip(dbClip));
		}

    protected void UpdateClipFromDB(LocalWobClip dbClip)
    {
			this.Canvas.Find(c => c.ID == dbClip.ID)?.UpdateFromDB(dbClip);
		}

    /// <summary>
    /// Returns null when nothing is flagged, and also when only the title changed, since SetTitle
    /// sets the canvas flag without touching any clip.
    /// </summary>
    internal List<LocalWobClip> FlushCanvas()
    {
      if (!this.UnsavedCanvasChanges)
        return null;

      var dbClips = new List<LocalWobClip>();

      foreach (Clip clip in this.Canvas)
        if (clip.UnsavedChanges)
          dbClips.Add(clip.Flush());

      if (dbClips.Count <= 0)
        return null;

      return dbClips;
    }

    /// <summary>
    /// Each flushed record carries its Clip back-reference, so each clip confirms itself before the
    /// canvas flag is reset.
    /// </summary>
    internal void ConfirmCanvasFlushedToDB(List<LocalWobClip> flushedClips)
    {
      foreach (var dbClip in flushedClips)
        dbClip.Clip.ConfirmFlushedToDB(dbClip);
      ResetCanvasChangedFlag();
    }

    public void SetCanvasChangedFlag()
    {
      UnsavedCanvasChanges = true;
      SetWobChangedFlag();
    }

    public void ResetCanvasChangedFlag()
    {
      UnsavedCanvasChanges = false;
    }

    public void SetTitle(string newTitle)
    {
      // An unchanged title sets no flag; a changed one counts as a canvas change and marks the wob
      // changed.
      if (this.Title == newTitle)
				return;
      this.Title = newTitle;
      SetCanvasChangedFlag();
    }

    public void LoadCanvas()
    {
      // The store fills Canvas first; IsCanvasLoaded is set only after that.
      AppCore.MemStore.LoadCanvas(this);
      IsCanvasLoaded = true;
    }

    public void ReleaseCanvas()
    {
      ((WorkObject)this).SaveChanges(true);
      this.Canvas.Clear();
      ResetCanvasChangedFlag();
      IsCanvasLoaded = false;
    }

    public void CreateClip()
    {
      Clip clip = new Clip();
      // OnAdded runs before the clip has its wob back-reference, which AddClip sets.
      clip.OnAdded();
      this.AddClip(clip);
    }

    protected void AddClip(Clip clip)
    {
			// The back-reference lets the clip report edits through OnClipChanged.
			clip.SetWob(this);
			this.Canvas.Add(clip);
    }

    internal void OnClipChanged(Clip changedClip)
    {
      SetCanvasChangedFlag();
    }

	}
}
