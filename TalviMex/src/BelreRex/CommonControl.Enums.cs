/*
 * Declares enums for common controls: control kind, hover cursor shape, evaluation support,
 * undo/redo entry type and history position; TextControl returns CursorType.Text on every hover.
 */
namespace BelreRex
{
	using System;
	using System.Windows.Forms;
	using torronex;
	using SyLib;

	public enum ControlType
	{
		None,
		Math,
		Text,
		Plot,
		Area,
		Picture
	}

	public enum CursorType
	{
		Default,
		Arrow,
		Text,
		Move,
		Moving,
		MovingAdd,
		SizeH,
		SizeV,
		SizeNWSE
	}

	public enum CtrlsEvalutionState
	{
		NotSupported,
		Evaluate,
		Disabled
	}

    public enum UnReDoType
    {
        Control,
        ControlAdd,
        ControlRemove
    }

    public enum UnReDoStatus
    {
        NoHistory,
        FullHistory,
        NoBack,
        NoForward
    }
}
