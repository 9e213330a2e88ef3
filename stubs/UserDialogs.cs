// Stand-in for the toast dialogs of Acr.UserDialogs, which no registry here serves: a toast is
// written to the console and kept as the last one shown.
using System;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public string LastToast { get; private set; }

        public void Toast(string message, TimeSpan? duration = null)
        {
            LastToast = message;
            Console.WriteLine(duration.HasValue ? $"[toast {duration.Value.TotalMilliseconds} ms] {message}" : $"[toast] {message}");
        }
    }
}
