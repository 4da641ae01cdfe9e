/*
 * Two addin host objects connect addins to the main form. PanelFormSerivce reads and writes named
 * values on the record selected in the project's selected context. Writes go through the view's
 * designer panel when there is one, and are moved onto the view's UI thread first when needed.
 * NotificationSerivce answers the IAddinHost calls with null or nothing. Through its
 * IProgressNotifier members it passes progress, log, error, record count and waiting state on to
 * the main form and the log manager. Both keep only the references given to their constructors.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Serialization;
using TalroRix.AsmLib;

namespace TalroRix.Contexer
{
	/// <summary>
	/// The property calls act on whatever context is selected when the call is made; the addin
	/// argument is not used to pick the target.
	/// </summary>
	public class PanelFormSerivce : IAddinHost 
	{
		MainForm _Mainform;

		public PanelFormSerivce(MainForm mainform)
		{
			_Mainform = mainform;
		}

		/// <summary>
		/// Returns null for every method name without reading its arguments.
		/// </summary>
		public object InvokeMethod(IContexerAddin addin, string methodName, object[] values)
		{
			return null;
		}

		/// <summary>
		/// Returns null when any link in the chain is missing: no selected context, no cached view
		/// or no selected record. Otherwise the name becomes a Context.Property that indexes the
		/// selected record.
		/// </summary>
		public object GetProperty(IContexerAddin addin, string name)
		{
         Context cntx = _Mainform.Project.SelectedContext;
         if (cntx == null)
            return null;
         AddinView panel = cntx.GetCachedSource();
         if (panel == null)
            return null;
         FormDesignerPanel pnl = panel.DesignerPanel;
         if (cntx.SelectedRecord == null)
            return null;
         Context.Property prop = cntx.GetProperty(name);
         return cntx.SelectedRecord[prop];
		}

		/// <summary>
		/// Returns without effect when there is no selected context or cached view.
		/// </summary>
		public void SetProperty(IContexerAddin addin, string name, object value)
		{
         Context cntx = _Mainform.Project.SelectedContext;
         if (cntx == null)
            return;
         AddinView panel = cntx.GetCachedSource();
         if (panel == null)
            return;
         // Controls must be used on the thread that created them. A call from another thread is
         // re-sent with Invoke, which blocks until the whole method, context lookup included, has
         // run again on the UI thread.
         if (panel.InvokeRequired)
         {
            panel.Invoke(new Action(() => { SetProperty(addin,name,value); }));
            return;
         }
         FormDesignerPanel pnl = panel.DesignerPanel;
			Context.Property prop = cntx.GetProperty(name);
         // When the panel holds a NorverixPanel, the write goes through it and the record is not
         // written directly here.
         if (pnl != null)
         {
            pnl.SetFieldValue(prop, value);
            return;
         }
         // Reached only when the view has no designer panel; without a selected record the value
         // is dropped.
         if (cntx.SelectedRecord == null)
				return;
         cntx.SelectedRecord.SetPropertyValue(prop, value, true);
		}
	}

	/// <summary>
	/// Only the IProgressNotifier side does any work; the IAddinHost members return null or do
	/// nothing.
	/// </summary>
	public class NotificationSerivce : IAddinHost, IProgressNotifier
	{
		private MainForm _Mainform;
		private LogManager _Logmanager;

		internal NotificationSerivce(MainForm mainform, LogManager logmanager)
		{
			_Mainform = mainform;
			_Logmanager = logmanager;
		}

		public object InvokeMethod(IContexerAddin addin, string methodName, object[] values)
		{
			return null;
		}

		public object GetProperty(IContexerAddin addin, string name)
		{
			return null;
		}

		public void SetProperty(IContexerAddin addin, string name, object value)
		{
		}

		/// <summary>
		/// These members are implemented explicitly, so callers reach them only through an
		/// IProgressNotifier reference, not through a NotificationSerivce variable.
		/// </summary>
		void IProgressNotifier.SetLogMessage(string text)
		{
			_Logmanager.SetLogMessage(text);
		}

		void IProgressNotifier.SetErrorMessage(string text)
		{
			// Logged under a fixed code that differs from the one in the exception overload below,
			// which also passes null as its third argument.
			_Logmanager.SetErrorMessage("CTQ-1E", text);
		}

		void IProgressNotifier.SetErrorMessage(string text, Exception exception)
		{
			_Logmanager.SetErrorMessage("CTQ-2X", text, null, exception);
		}

		void IProgressNotifier.SetProgressMessage(string text)
		{
			_Mainform.Progress(text, null);
		}

		/// <summary>
		/// Reports whether the main form is disposed, not this object.
		/// </summary>
		bool IProgressNotifier.IsDisposed
		{
			get { return _Mainform.IsDisposed ; }
		}

		void IProgressNotifier.SetProgressAdd()
		{
			_Mainform.IncrementProgress();
		}

		void IProgressNotifier.SetProgressEnd()
		{
			_Mainform.PopProgressRange();
		}

		void IProgressNotifier.SetProgressStart(int maximum)
		{
			_Mainform.PushProgressRange(maximum);
		}

		void IProgressNotifier.SetProgressValue(int value)
		{
			_Mainform.SetProgressValue(value);
		}

		/// <summary>
		/// Unlike SetProgressMessage, which passes null, this internal call hands a declaration on
		/// to the main form.
		/// </summary>
		internal void Progress(string text, IContexerDeclaration contexer)
		{
			_Mainform.Progress(text, contexer);
		}

		internal void ProgressClear()
		{
			_Mainform.ProgressClear();
		}

		void IProgressNotifier.SetRecordCounter(int num)
		{
			_Mainform.SetRecordCounter(num);
		}

		void IProgressNotifier.SetWating(bool flag)
		{
			_Mainform.SetWating(flag);
		}
	}
}
