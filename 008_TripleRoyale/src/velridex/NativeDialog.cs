/*
 * Static facade over the mobile dialog and picker types. The OpenDialog overload is chosen by how
 * many button labels are given: one for an info dialog, two for a confirm dialog and three for a
 * dialog with a neutral button.
 */
using System;
using UnityEngine;

namespace velridex
{
	public class NativeDialog
	{
		public static void OpenDialog (string title, string message, string ok = "Ok", Action okAction = null) {
			MobileDialogInfo.Create(title, message, ok, okAction);
		}
		public static void OpenDialog (string title, string message, string yes, string no, Action yesAction = null, Action noAction = null) {
			MobileDialogConfirm.Create(title, message, yes, no, yesAction, noAction);
		}
		public static void OpenDialog (string title, string message, string accept, string neutral, string decline, Action acceptAction = null, Action neutralAction = null, Action declineAction = null) {
			MobileDialogNeutral.Create(title, message, accept, neutral, decline, acceptAction, neutralAction, declineAction);
		}
		/// <summary>
		/// Date and callbacks are passed on unchanged; callbacks default to null.
		/// </summary>
		public static void OpenDatePicker (int year, int month, int day, Action<DateTime> onChange = null, Action<DateTime> onClose = null) {
			MobileDateTimePicker.CreateDate(year, month, day, onChange, onClose);
		}
		public static void OpenTimePicker (Action<DateTime> onChange = null, Action<DateTime> onClose = null) {
			MobileDateTimePicker.CreateTime(onChange, onClose);
		}
	}
}
