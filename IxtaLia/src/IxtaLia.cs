/*
 * Shared enums and small structs for UI controls, buffered input and network events, status and
 * data types; every declaration holds data and none has behaviour.
 */
using System;
using System.Data;
using System.Xml.XPath;
using System.Drawing;
using IxtaLia;

namespace IxtaLia
{
	#region Graphic UI enums
	public enum enumTableType{Graphic, DataTable, Border, Other, Sound};
	public enum enumBorderFillType {None, Graphic, Color};
	public enum ControlState{ Normal, Disabled, Hidden, Focus, MouseOver, Pressed, LastState } ;
	public enum RenderMode {NotSet, ThreeD, TwoD}
	public enum ListBoxStyle {SingleSelection, Multiselection, NoSelection}
    #endregion
	#region Graphic UI item structures
	/// <summary>
	/// A combo box entry holding its display text, attached data, screen rectangle and a visibility
	/// flag.
	/// </summary>
	public struct ComboBoxItem
	{
		public string ItemText;
		public object ItemData;
		public System.Drawing.Rectangle ItemRect;
		public bool IsItemVisible;
	}
	/// <summary>
	/// A list box entry with the same fields as ComboBoxItem, except that it keeps a selection flag
	/// in place of the visibility flag.
	/// </summary>
	public struct ListBoxItem
	{
		public string ItemText;
		public object ItemData;
		public System.Drawing.Rectangle ItemRect;
		public bool IsItemSelected;
	}
	#endregion
	#region Message enums
	/// <summary>
	/// Kinds of buffered mouse and keyboard events.
	/// </summary>
	public enum BufferedInputEventTypes{
		enumMouseWheelMove, enumMouseMoved, enumMouseUp, enumMouseDown,
		enumKeyboardKeyDown, enumKeyboardKeyUp};
	/// <summary>
	/// Kinds of buffered network session events.
	/// </summary>
	public enum BufferedNetworkEventTypes{
		enumPlayerJoined, enumPlayerQuit, enumHostMigrated, enumDataReceived,
		enumSessionTerminated, enumConnection, enumGameListUpdate, enumCanceledGameSearch
	}
	#endregion
	#region enums for Data Types and Status
	public  enum enumStatus { Unknown, Online, Offline };
	public enum enumType {Long, Int, Double, String, Bool, NotSet, List, Float};
	#endregion
}
/// <summary>
/// Declared outside the IxtaLia namespace, so this and DirectXTimer sit in the global namespace.
/// </summary>
public enum VertexProcessingType {Software, Mixed, Hardware, PureHardware}
public enum DirectXTimer{ Reset, Start, Stop, Advance, GetAbsoluteTime,GetApplicationTime, GetElapsedTime};
