/*
 * Shared app utilities: relative-time labels, MD5 hex hashing, toasts, async waits run through
 * Task.Run, JSON object checks, attribute lookup and awaiting work posted to the UI thread.
 */
using AllGames_Together.Models;
using AllGamesLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AllGames_Together.Helpers
{
	static class Helper
	{

		/// <summary>
		/// The thresholds pick the coarsest unit that fits. Math.Round uses banker's rounding, so
		/// 90 minutes gives TotalHours 1.5 and rounds to 2 hours, and 45 days gives 45/30 = 1.5 and
		/// so 2 months. The span is absolute, so future times read the same as past ones.
		/// </summary>
		internal static string TimeToString(DateTimeOffset time)
		{
			var span = DateTimeOffset.UtcNow.Subtract(time).Duration();
			if (span.TotalMinutes < 0.95)
			{
				return AppResources.Couple_of_seconds_ago;
			}

			if (span.TotalMinutes < 59.5)
			{
				var minutes = (int)Math.Round(span.TotalMinutes, 0);
				if (minutes == 1)
				{
					return AppResources.A_minute_ago;
				}

				return string.Format(AppResources._0__minutes_ago, minutes);
			}

			if (span.TotalHours < 23.5)
			{
				var hours = (int)Math.Round(span.TotalHours, 0);
				if (hours == 1)
				{
					return AppResources.An_hour_ago;
				}

				return string.Format(AppResources._0__hours_ago, hours);
			}

			if (span.TotalDays < 29.5)
			{
				var days = (int)Math.Round(span.TotalDays, 0);
				if (days == 1)
				{
					return AppResources.A_day_ago;
				}

				return string.Format(AppResources._0__days_ago, days);
			}

			if (span.TotalDays < 364.5)
			{
				var months = (int)Math.Round(span.TotalDays / 30, 0);
				if (months == 1)
				{
					return AppResources.A_month_ago;
				}

				return string.Format(AppResources._0__months_ago, months);
			}

			if (span.TotalDays > 364.4)
			{
				var years = (int)Math.Round(span.TotalDays / 365, 0);
				if (years == 1)
				{
					return AppResources.A_year_ago;
				}

				return string.Format(AppResources._0__years_ago, years);
			}
			return null;
		}

		/// <summary>
		/// ASCII encoding turns non-ASCII characters into '?', and X2 writes each of the 16 hash
		/// bytes as two uppercase hex digits, 32 characters in all.
		/// </summary>
		public static string CalculateMd5Hash(string input)
		{
			// step 1, calculate MD5 hash from input
			var md5 = System.Security.Cryptography.MD5.Create();
			var inputBytes = Encoding.ASCII.GetBytes(input);
			var hash = md5.ComputeHash(inputBytes);

			// step 2, convert byte array to hex string
			var sb = new StringBuilder();
			foreach (var b in hash)
			{
				sb.Append($"{b:X2}");
			}

			return sb.ToString();
		}


		internal static void ShowToast(string message, int milliseconds = 0)
		{
			try
			{
				if (!string.IsNullOrEmpty(message))
				{
					// Zero means the toast library's default duration.
					if (milliseconds == 0)
					{
						Acr.UserDialogs.UserDialogs.Instance.Toast(message);
					}
					else
					{
						Acr.UserDialogs.UserDialogs.Instance.Toast(message, TimeSpan.FromMilliseconds(milliseconds));
					}
				}
			}
			catch (Exception e)
			{
				DebugHelper.Log(e);
			}
		}

		internal static async Task Wait(int milliseconds)
		{
			await Task.Run(() => Task.Delay(milliseconds));
		}

		internal static async Task Wait(CancellationToken ct)
		{
			// Delays int.MaxValue milliseconds, so in practice it ends only when ct is cancelled,
			// by throwing the cancellation.
			await Task.Run(() => Task.Delay(int.MaxValue, ct), ct);
		}

		internal static async Task Wait(int milliseconds, CancellationToken ct)
		{
			await Task.Run(() => Task.Delay(milliseconds, ct), ct);
		}

		/// <summary>
		/// A timeout of 0 waits without limit; otherwise a token source cancels the wait after
		/// timeout milliseconds.
		/// </summary>
		internal static async Task Wait(AutoResetEventAsync autoResetEvent, int timeout = 0)
		{
			if (timeout == 0)
				await Task.Run(async () => await autoResetEvent.WaitAsync());
			else
				await Task.Run(async () => await autoResetEvent.WaitAsync(new CancellationTokenSource(timeout).Token));
		}

		internal static async Task Wait(AutoResetEventAsync autoResetEvent, CancellationToken token)
		{
			await Task.Run(async () => await autoResetEvent.WaitAsync(token), token);
		}

		/// <summary>
		/// Only text that parses as a JSON object returns true. Malformed text or a top-level array
		/// raises JsonReaderException and returns false.
		/// </summary>
		internal static bool ValidateJSON(string s)
		{
			try
			{
				JObject.Parse(s);
				return true;
			}
			catch (JsonReaderException)
			{
				return false;
			}
		}

		internal static bool IsAttributeDefined(PropertyInfo propertyInfo, Type attributeType)
		{
			return Attribute.IsDefined(propertyInfo, attributeType);
		}

		/// <summary>
		/// The task completes once action has run on the main thread, or faults with the exception
		/// it threw.
		/// </summary>
		internal static Task BeginInvokeOnMainThreadAsync(Action action)
		{
			var tcs = new TaskCompletionSource<object>();
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					action();
					tcs.SetResult(null);
				}
				catch (Exception e)
				{
					tcs.SetException(e);
				}
			});
			return tcs.Task;
		}
	}
}
