/*
 * Edits one WorkObject's first canvas clip as plain text, or shows its title when it has no clip.
 * Edits are written back as XAML. LoadCanvas attaches the object and fills the editor. Typing sets
 * CanvasContentChanged, except during UpdateView's own text assignment. On Completed, changes are
 * flushed, the text is reloaded and OnCompleted is raised. RefreshView, FlushView and UpdateView
 * read Wob without a null check, so they rely on LoadCanvas having run.
 */
using System;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Pursuit.Core;


namespace Pursuit.XamForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WobCanvasEditor : ContentView
	{
		private bool IgnoreUIEvents;

		public WobCanvasEditorChangedEventHandler OnCompleted;

		internal WorkObject Wob { get; private set; }

		public bool CanvasContentChanged { get; private set; }

		public WobCanvasEditor()
		{
			InitializeComponent();
		}

		internal void LoadCanvas(WorkObject wobToAttach)
		{
			Wob = wobToAttach;
			Wob.LoadCanvas();
			UpdateView();
		}

		internal void ReleaseCanvas()
		{
			Wob = null;
		}
		
		internal void FlushView()
		{
			FlushContent();
		}

		internal void BeginCanvasEdit()
		{
			// setting focus to canvas editor
			CanvasEditor.Focus();
		}

		internal void EndCanvasEdit()
		{
			// removing focus to canvas editor
			if(CanvasEditor.IsFocused)
				CanvasEditor.SendCompleted();
		}

		internal void RefreshView()
		{
			if (Wob.NeedsViewUpdate)
				UpdateView();
		}

		void CanvasEditor_Focused(object sender, FocusEventArgs e)
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				// On iOS, short texts under 100 characters scroll the grandparent ScrollView back
				// to the top.
				if(CanvasEditor.Text.Length<100)
				{
					ScrollView scrollview = (ScrollView)Parent.Parent;
					if(scrollview!=null)
					{
						scrollview.ScrollToAsync(0, 0, true);
					}
				}
			}
		}

		void CanvasEditor_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (IgnoreUIEvents)
				return;

			CanvasContentChanged = true;
		}

		void CanvasEditor_Completed(object sender, EventArgs e)
		{
			if (Wob == null)
				return;
			
			// The flush has to come first, because UpdateView overwrites the editor text and
			// clears CanvasContentChanged.
			FlushContent();
			UpdateView();

			OnCompleted?.Invoke();
		}

		void FlushContent()
		{
			if (!CanvasContentChanged)
				return;

			// Creates a clip when there is none, so that Canvas[0] exists.
			if(Wob.Canvas.Count == 0)
				Wob.CreateClip();		
			
			Wob.Canvas[0].SetContentConvertToXAML(CanvasEditor.Text);
		}

		/// <summary>
		/// Returns the trimmed text before the first newline, capped at 255 characters. If the text
		/// starts with a newline, has no newline, or its first line trims to empty, it falls back
		/// to space-separated words. Words are added while the built length plus the next word
		/// stays within 255.
		/// </summary>
		internal string GetFirstLine()
		{
			const int max = 255;

			StringBuilder sb = new StringBuilder();

			int l = CanvasEditor.Text.IndexOf(Environment.NewLine);
			
			if (l > 0)
				sb.Append(CanvasEditor.Text.Substring(0,Math.Min(l, max)).Trim());

			if (sb.Length == 0)
			{
				string[] ws = CanvasEditor.Text.Split(' ');

				for(int i = 0;i<ws.Length;i++)
				{
					if (sb.Length + ws[i].Length > max)
						break;

					if (sb.Length > 0)
						sb.Append(" ");

					sb.Append(ws[i]);
				}
			}

			return sb.ToString();
		}

		internal void UpdateView()
		{
			// Suppresses TextChanged, so that loading text programmatically is not counted as a
			// user edit.
			IgnoreUIEvents = true;

			CanvasEditor.Text = Wob.Canvas.Count == 0 ?
				Wob.Title : 				
				Wob.Canvas[0].GetContentPlainText();

			CanvasContentChanged = false;
			Wob.NeedsViewUpdate = false;
			IgnoreUIEvents = false;
		}
	}
}
