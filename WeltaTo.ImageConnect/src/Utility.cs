/*
 * Turns a byte count into a short readable size and writes an exception and its nested exceptions
 * to a log4net logger, one line per exception.
 */
using System;
namespace WeltaTo.ImageConnect
{
	public static class Utility
	{
		public static string ByteSizeAsFriendlyString(long bytes)
		{
			if (Math.Abs(bytes) < 1024)
			{
				return string.Format("{0} B", bytes);
			}

			// Units step by 1024, and Math.Abs lets negative counts pick a unit too; for example
			// 1,572,864 bytes is 1536 KB, which is 1.5 MB, so the result is "1.5 MB".
			double kb = bytes / 1024.0;
			if (Math.Abs(kb) < 1024)
			{
				return string.Format("{0:F0} KB", kb);
			}

			double mb = kb / 1024;
			if (Math.Abs(mb) < 1024)
			{
				return string.Format("{0:F1} MB", mb);
			}

			double gb = mb / 1024;
			if (Math.Abs(gb) < 1024)
			{
				return string.Format("{0:F2} GB", gb);
			}

			double tb = gb / 1024;
			return string.Format("{0:F3} TB", tb);
		}

		public static void LogException(log4net.ILog log, Exception exp)
		{
			// The count goes up by one per step down the InnerException chain; a recursive call
			// for an AggregateException's inner exceptions starts again at 1.
			int depth = 0;
			while (exp != null)
			{
				log.Error("Exception " + (++depth) + ":  " + exp.GetType().Name + ":  " + exp.Message);

                if (exp is System.Xml.XmlException)
                {
                    var x = (System.Xml.XmlException)exp;
                    log.Error("LineNumber: " + x.LineNumber);
                    log.Error("LinePosition: " + x.LinePosition);
                }
                else if (exp is AggregateException)
                {
                    var x = (AggregateException)exp;
                    x = x.Flatten();
                    foreach (var innerException in x.InnerExceptions)
                    {
                        log.Error("AggregateException inner exception:");
                        Utility.LogException(log, innerException);
                    }
                }
                exp = exp.InnerException;
			}
		}
	}
}
