using System;

namespace IxtaLia
{
	/// <summary>
	/// Arguments of DragDrop, DragOver, DragEnter and DragLeave. The drag data and its source are
	/// read from the forms collection at the time the event is raised.
	/// </summary>
	public class DSDragEventArgs : System.EventArgs
	{
		#region Class Variables
		private DSBaseControl m_oSender;
		private DSForms m_oForms;
		#endregion

		public DSDragEventArgs(DSBaseControl oSender, DSForms oForms)
		{
			m_oSender = oSender;
			m_oForms = oForms;
		}

		#region Getters/Setters
		public DSBaseControl Control
		{
			get { return m_oSender; }
		}

		public DSForms Forms
		{
			get { return m_oForms; }
		}

		public object Data
		{
			get { return m_oForms.DragAndDropData; }
		}

		public DSBaseControl SourceControl
		{
			get { return m_oForms.DragAndDropSourceControl; }
		}
		#endregion
	}
}
