using System;
using System.Text;
using System.Xml.Linq;

namespace Pursuit.Core
{
    /// <summary>
    /// Notepad / WordPad like plugin attached to a WobCanvas to capture additional information related to the associated node.
    /// </summary>
    public class Clip
    {

        // Model
        public Int64 ID { get; private set; }
        public ClipState State { get; private set; }
        public WobCanvas Wob { get; private set; }
        /// <summary>
        /// Content can technically be in RTF or plain text.
        /// </summary>
        public String Content { get; private set; }
        public DateTime Updated { get; private set; }

        // GUI
        public Boolean UnsavedChanges;

        /// <summary>
        /// This flag controls whether or not to respond to OnChange events. It's true while setting the Clip content, which could come from multiple sources.
        /// </summary>
        private Boolean IgnoreOnChangeEvent;

        public ContentFormat Format { get; private set; }
        /// <summary>
        /// Represents a new Clip instance that doesn't exist yet in the database.
        /// </summary>
        public Clip()
        {
            State = ClipState.Ghost;
            Wob = null;
            Content = null;
            Updated = DateTime.Now;
        }
        /// <summary>
        /// Represents a model instance created from a database Clip.
        /// </summary>
        public Clip(LocalDBSchema.LocalWobClip dbClip)
        {
            UpdateFromDB(dbClip);
        }

        internal void UpdateFromDB(LocalDBSchema.LocalWobClip dbClip)
        {
            ID = dbClip.ID;
            State = dbClip.State;

            // Suppresses OnChange so that loading from the database does not set UnsavedChanges,
            // move Updated or notify the Wob. Updated is then taken from the row.
            IgnoreOnChangeEvent = true;
            SetContent(dbClip.Content);
            IgnoreOnChangeEvent = false;

            Updated = dbClip.Updated.ToLocalTime();
        }


        internal void SetWob(WobCanvas node)
        {
            // Both checks use the prior state. Attaching a node turns a pending add into New, and
            // detaching returns any clip to Ghost.
            if (node != null && State == ClipState.AddToNode) State = ClipState.New;
            if (node == null && State != ClipState.Ghost) State = ClipState.Ghost;

            Wob = node;
        }

        internal LocalDBSchema.LocalWobClip Flush()
        {
            return new LocalDBSchema.LocalWobClip()
            {
                Clip = this,
                ID = this.ID,
                // WobID should only be needed for first save after Clip.Add(). Cannot store it other wise "Cannot create Clip for a node that already has a Clip". Need to enforce the flow over to AddToNode enum in some common ways.
                WobID = Wob.ID,
                State = this.State,
                Content = Content
            };
        }

        internal void ConfirmFlushedToDB(LocalDBSchema.LocalWobClip dbClip)
        {
            // First save
            if (ID == 0 && dbClip.ID != 0)
            {
                this.ID = dbClip.ID;
                State = ClipState.Available;
            }
            // making it available for future saves
            UnsavedChanges = false;
        }

        #region User Actions

        public void OnAdded()
        {
            if (State == ClipState.Ghost) State = ClipState.AddToNode;
            else if (State == ClipState.Deleted) State = ClipState.Available; // undo!
            else throw new Exception("Add() operation not applicable for Clip with state " + State.ToString());

            OnChange();
        }

        public void OnRemoved()
        {
            // A clip in Ghost, AddToNode or Deleted state throws here.
            if (State == ClipState.Available || State == ClipState.New) State = ClipState.Deleted;
            else throw new Exception("Remove() operation not applicable for Clip with state " + State.ToString());

            OnChange();
        }

        public void SetContent(String content)
        {
            Content = content;
            if (Content != null)
            {
                // Classified by prefix only: "<FlowDocument..." is XAML and "{\rtf..." is RTF.
                // Anything else, including empty text, is plain text.
                Format = Content.StartsWith("<FlowDocument") ? ContentFormat.XAML : Content.StartsWith(@"{\rtf") ? ContentFormat.RTF : ContentFormat.PlainText;
            }
            else
                Format = ContentFormat.PlainText;
            OnChange();
        }

        public String GetContentPlainText()
        {
            if (Format == ContentFormat.XAML)
            {
                StringBuilder sb = new StringBuilder();
                XElement flowDoc = XElement.Parse(Content);

                XNamespace xml = flowDoc.GetDefaultNamespace();


                // Only top-level Paragraph elements are read and other blocks are skipped. Value
                // joins all nested text, and every paragraph ends with a newline, including the
                // last.
                foreach (XElement paragraph in flowDoc.Elements())
                {
                    if (paragraph.Name.LocalName == "Paragraph")
                    {
                        sb.Append(paragraph.Value);
                        sb.Append(Environment.NewLine);
                    }
                }

                return sb.ToString();
            }
            else
            {
                // RTF comes back as raw markup, and null stays null.
                return Content;
            }

        }

        public void SetContentConvertToXAML(String textContent)
        {
            String newContent;
            if (textContent.Length == 0) { newContent = ""; }

            // This seems to be technically a Namespace
            XNamespace xml = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

            XElement xelFlowDoc = new XElement(xml + "FlowDocument");
            xelFlowDoc.SetAttributeValue("PagePadding", "5, 0, 5, 0");
            xelFlowDoc.SetAttributeValue("AllowDrop", "True");

            // ReadLine splits on \r, \n and \r\n. Empty text yields a FlowDocument with no
            // paragraphs.
            using (System.IO.StringReader reader = new System.IO.StringReader(textContent))
            {
                string line;
                bool first = true;
                XElement xelP;
                while ((line = reader.ReadLine()) != null)
                {
                    xelP = new XElement(xml + "Paragraph");
                    // Only the first line gets the heading style. For example, "Title\nnotes"
                    // gives two Paragraphs, the first at FontSize 16 with a bottom margin of 10.
                    if (first)
                    {
                        xelP.SetAttributeValue("Margin", "0,0,0,10");
                        xelP.SetAttributeValue("FontSize", "16");
                        first = false;
                    }
                    xelP.SetValue(line);
                    xelFlowDoc.Add(xelP);
                }
            }

            // XElement.ToString writes the namespace as a default xmlns attribute, so the text
            // still starts with "<FlowDocument" and SetContent classifies it as XAML.
            newContent = xelFlowDoc.ToString();

            SetContent(newContent);
        }


        public void OnChange()
        {
            if (IgnoreOnChangeEvent) return;

            UnsavedChanges = true;
            // Updated is kept in local time, matching UpdateFromDB.
            Updated = DateTime.Now;

            if (Wob != null) Wob.OnClipChanged(this);
        }

        #endregion

    }
}
