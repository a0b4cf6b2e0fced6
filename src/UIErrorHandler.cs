/*
 * Reports failures to the user. Faulted tasks and exceptions become a logged message in an Error
 * message box, except an expired-token exception, which counts as handled with no dialog. Each
 * HandledError returns true when the error was dealt with, and false when there was nothing to
 * report.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin
{
	public static class UIErrorHandler
	{
		public static bool SwallowError(Task task)
		{
			// Reports only whether the task faulted; nothing is logged or shown.
			return task.IsFaulted;
		}

		public static bool HandledError(this Task task, string context = null)
		{
			if (task.IsFaulted)
			{
				Logger.Error("HandledError(Task, string): task is faulted");
				// Only the first inner exception of the task's AggregateException is reported.
				return HandledError(task.Exception.InnerException, context);
			}

			return false;
		}

		/// <summary>
		/// Displays an error message if an exception is not null
		/// </summary>
		public static bool HandledError(Exception ex, string context = null)
		{
			if (ex != null)
			{
				Logger.Info("HandledError(Exception, string) called with exception");
				// One level of AggregateException is unwrapped. A null context concatenates as
				// empty; with context "Upload failed: " and message "Timeout", the box shows
				// "Upload failed: Timeout".
				var exToShow = ex is AggregateException && ex.InnerException != null ? ex.InnerException : ex;
				if (exToShow is ExpiredObdaDorAuthTokenException)
				{
					return true;
				}
				return HandledError(context + exToShow.Message);
			}

			return false;
		}

		/// <summary>
		/// Displays an error message if the message is not empty
		/// </summary>
		public static bool HandledError(String message)
		{
			Logger.Info("HandledError(string) called");
			// A null, empty or whitespace-only message shows nothing and returns false.
			if (!string.IsNullOrWhiteSpace(message))
			{
				Logger.Error(message);
				MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return true;
			}

			return false;
		}
	}
}
