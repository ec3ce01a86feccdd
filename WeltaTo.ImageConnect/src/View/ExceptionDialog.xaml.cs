/*
 * Shows error messages in a modal dialog. The one-argument DisplayDialog only sets the text. The
 * two-argument one also appends the type and message of each exception in the inner-exception
 * chain, logs the text and stack trace, and makes the dialog topmost. It renders an HTML error
 * body taken from the first OgcWebException in the chain.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using WeltaTo.OGCUtility;
using log4net;

namespace WeltaTo.ImageConnect.View
{
	/// <summary>
	/// Interaction logic for ExceptionDialog.xaml
	/// </summary>
	public partial class ExceptionDialog : Window
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public ExceptionDialog()
		{
			InitializeComponent();
		}

		public static void DisplayDialog(string message)
		{
			ExceptionDialog dialog = new ExceptionDialog();
			dialog.textMessage.Text = message;
			dialog.ShowDialog();
		}

		public static void DisplayDialog(string message, Exception exp)
		{
			ExceptionDialog dialog = new ExceptionDialog();
			dialog.textMessage.Text = message + Environment.NewLine + Environment.NewLine + GenerateExceptionMessage(exp);
			logger.Error("ExceptionDialog:  " + dialog.textMessage.Text);
			logger.Error(exp.StackTrace);
			OgcWebException ogcExp = null;
			// Only the outermost OgcWebException in the chain is used.
			for (var e = exp; e != null; e = e.InnerException)
			{
				if (e is OgcWebException)
				{
					ogcExp = (OgcWebException)e;
					break;
				}
			}
			if (ogcExp == null)
			{
				dialog.htmlMessage.Visibility = Visibility.Collapsed;
			}
			else if (exp != null && ogcExp.WebResponse != null && ogcExp.WebResponse.ContentType != null && ogcExp.WebResponse.ContentType.MediaType == "text/html")
			{
				// Disposing the reader also closes the response's memory stream.
				using (StreamReader sr = new StreamReader(ogcExp.WebResponse.MemoryStream))
				{
					string htmlView = sr.ReadToEnd();
					dialog.htmlMessage.NavigateToString(htmlView);
				}

			}
			dialog.Topmost = true;
			dialog.ShowDialog();
		}

		private static string GenerateExceptionMessage(Exception exp)
		{
			StringBuilder sb = new StringBuilder();
			for (var e = exp; e != null; e = e.InnerException)
			{
				// Example: a wrapper exception around a WebException yields two lines, outer
				// first, each as type name, a colon, two spaces and the message.
				sb.AppendLine(e.GetType().Name + ":  " + e.Message);
			}
			return sb.ToString();
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

	}
}
