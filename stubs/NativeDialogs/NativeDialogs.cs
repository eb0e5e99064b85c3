// Stand-in for the native dialogs plugin (MobileDialogInfo/Confirm/Neutral, MobileDateTimePicker): there is
// no user on this machine, so a dialog is only logged and none of its button or close callbacks fires.
using System;
using UnityEngine;

public static class MobileDialogInfo
{
    public static void Create(string title, string message, string ok, Action okAction)
    {
        Debug.Log("Native dialog (no user here, nothing is pressed): \"" + title + "\" " + message + " [" + ok + "]");
    }
}

public static class MobileDialogConfirm
{
    public static void Create(string title, string message, string yes, string no, Action yesAction, Action noAction)
    {
        Debug.Log("Native dialog (no user here, nothing is pressed): \"" + title + "\" " + message + " [" + yes + "] [" + no + "]");
    }
}

public static class MobileDialogNeutral
{
    public static void Create(string title, string message, string accept, string neutral, string decline, Action acceptAction, Action neutralAction, Action declineAction)
    {
        Debug.Log("Native dialog (no user here, nothing is pressed): \"" + title + "\" " + message + " [" + accept + "] [" + neutral + "] [" + decline + "]");
    }
}

public static class MobileDateTimePicker
{
    public static void CreateDate(int year, int month, int day, Action<DateTime> onChange, Action<DateTime> onClose)
    {
        Debug.Log("Native date picker (no user here, nothing is picked): " + year + "-" + month + "-" + day);
    }

    public static void CreateTime(Action<DateTime> onChange, Action<DateTime> onClose)
    {
        Debug.Log("Native time picker (no user here, nothing is picked)");
    }
}
