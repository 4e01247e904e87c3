// Stand-in for the Microsoft App Center Crashes SDK: reported errors go to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Attachments are ignored here; App Center adds them to the error report.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var error = exception == null ? "(no exception)" : $"{exception.GetType().FullName}: {exception.Message}";
            Console.Error.WriteLine($"[Crashes] {error}");
            if (properties != null && properties.Count > 0)
            {
                Console.Error.WriteLine("[Crashes]   " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")));
            }
        }
    }

    public class ErrorAttachmentLog
    {
    }
}
