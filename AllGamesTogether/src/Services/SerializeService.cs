/*
 * Wraps Json.NET with shared TypeNameHandling.Auto settings, which write and read $type names
 * where a value's runtime type differs from its declared type. Empty or null input deserializes to
 * defaultValue, and serialization is retried when it throws InvalidOperationException.
 */
using AllGames_Together.Helpers;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace AllGames_Together.Services
{
	public static class SerializeService
	{
		static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto
		};

		public static T Deserialize<T>(string serialized, T defaultValue = default(T))
		{
			T result;

			if (!string.IsNullOrEmpty(serialized))
			{
				result = JsonConvert.DeserializeObject<T>(serialized, JsonSerializerSettings);
			}
			else
			{
				result = defaultValue;
			}

			return result;
		}

		public static async Task<T> DeserializeAsync<T>(string serialized, T defaultValue = default(T))
		{
			return await Task.Run(() => !string.IsNullOrEmpty(serialized) ? JsonConvert.DeserializeObject<T>(serialized, JsonSerializerSettings) : defaultValue);
		}

		/// <summary>
		/// Makes up to three immediate attempts. Other exception types escape at once, and after
		/// three failures the last InvalidOperationException is rethrown.
		/// </summary>
		public static string Serialize<T>(T item)
		{
			string result = null;
			int count = 0;
			Exception exception = null;
			bool success = false;

			while (!success && count < 3)
			{
				try
				{
					count++;

					result = JsonConvert.SerializeObject(item, JsonSerializerSettings);
					success = true;
				}
				catch (InvalidOperationException e)
				{
					exception = e;
					result = null;
					success = false;
				}
			}

			if (success)
			{
				return result;
			}

			if (exception != null)
				throw exception;
			throw new Exception("Serialize failed");
		}

		/// <summary>
		/// Works like Serialize but off the calling thread, with up to six attempts and a random
		/// 250 to 1499 millisecond pause after each failure, including the last.
		/// </summary>
		public static async Task<string> SerializeAsync<T>(T item)
		{
			return await Task.Run(async () =>
			{
				string result = null;
				int count = 0;
				Exception exception = null;
				bool success = false;
				var random = new Random();

				while (!success && count < 6)
				{
					try
					{
						count++;

						result = JsonConvert.SerializeObject(item, JsonSerializerSettings);
						success = true;
					}
					catch (InvalidOperationException e)
					{
						exception = e;
						result = null;
						success = false;
						await Task.Delay(random.Next(250, 1500));
					}
				}

				if (success)
				{
					return result;
				}

				if (exception != null)
					throw exception;
				throw new Exception("SerializeAsync failed");
			});
		}
	}
}
