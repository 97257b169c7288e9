// Stand-in for the NativeDialogs plug-in: the dialog stays open (Host.Dialog*) until the host answers with a button
// label (Host.AnswerDialog), which is then passed to the callback.
using System;
using Stubs;

public class NativeDialogs
{
	public static readonly NativeDialogs Instance = new NativeDialogs();

	public void ShowMessageBox(string title, string message, string[] buttons, bool cancelable, Action<string> onButton)
	{
		Host.DialogTitle = title;
		Host.DialogMessage = message;
		Host.DialogButtons = buttons;
		Host.dialogCallback = onButton;
	}
}
