/*
 * Keeps a back/forward history of FrameEditor entries, like a browser's, with index pointing at
 * the current entry or -1 when empty. Record adds entries, GoBack and GoForward move the index and
 * have mainForm show that entry, and RemoveFrame purges a frame's entries.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	public class SheetHistoryService : EmptyService
	{
		private MainForm mainForm;

		private int index = -1;

		private List<FrameEditor> entries = new List<FrameEditor>();

		public bool CanBack => index > 0;

		public bool CanForward => index < entries.Count - 1;

		internal SheetHistoryService(MainForm b)
		{
			mainForm = b;
		}

		internal void Record(FrameEditor b)
		{
			if (index > -1 && entries.Count > 0)
			{
				// Recording the current entry again is ignored, so a repeated selection adds no
				// duplicate.
				if (entries[index] == b)
				{
					return;
				}
				// Forward entries are dropped first: with five entries and index 2, three remain
				// and the new one lands at index 3.
				for (; index < entries.Count - 1; )
				{
					entries.RemoveAt(entries.Count - 1);
				}
			}
			index = entries.Count;
			entries.Add(b);
		}

		internal void RemoveFrame(Frame b)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i].Frame == b)
				{
					entries.RemoveAt(i);
					i--;
				}
			}
			if (entries.Count == 0)
			{
				index = -1;
				return;
			}
			// After removal the position jumps to the newest entry rather than staying where it
			// was.
			index = entries.Count - 1;
		}

		internal void GoBack()
		{
			if (entries.Count == 0)
			{
				return;
			}
			if (index < 1)
			{
				return;
			}
			index--;
			FrameEditor entry = Current();
			if (entry != null)
			{
				mainForm.ShowHistoryEntry(entry);
			}
		}

		internal void GoForward()
		{
			if (entries.Count != 0 && index != entries.Count - 1 && index < entries.Count && entries.Count > 0)
			{
				index++;
				mainForm.ShowHistoryEntry(entries[index]);
			}
		}

		internal FrameEditor Current()
		{
			if (entries.Count == 0)
			{
				return null;
			}
			if (index == 0)
			{
				return entries[0];
			}
			return entries[index];
		}

		internal void ClearHistory()
		{
			entries.Clear();
			index = -1;
		}
	}
}
