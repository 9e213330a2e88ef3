/*
 * Four Newtonsoft converters store a collection of subscribed games, players, messages or turns as
 * a JSON string whose content is itself JSON. WriteJson serializes the collection with default
 * settings, then writes that text as one string token. ReadJson reads the string back and parses
 * it. CanConvert matches only the exact ObservableCollection type.
 */
using AllGames_Together.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;

namespace AllGames_Together.Helpers
{
	public class SubscribedGamesJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ObservableCollection<SubscribedGame>);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A null token yields null here, unlike TurnsJsonConverter, which returns an empty
			// collection.
			string str = serializer.Deserialize<string>(reader);
			if (str != null)
			{
				return JsonConvert.DeserializeObject<ObservableCollection<SubscribedGame>>(str);
			}

			return null;
		}

		/// <summary>
		/// A one-item list is written as a quoted string like "[{...}]" with its inner quotes
		/// escaped, not as a JSON array.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			string json = JsonConvert.SerializeObject(value);
			serializer.Serialize(writer, json);
		}
	}

	public class PlayersJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ObservableCollection<Player>);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			string str = serializer.Deserialize<string>(reader);
			if (str != null)
			{
				return JsonConvert.DeserializeObject<ObservableCollection<Player>>(str);
			}

			return null;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			string json = JsonConvert.SerializeObject(value);
			serializer.Serialize(writer, json);
		}
	}

	public class MessagesJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ObservableCollection<Message>);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			string str = serializer.Deserialize<string>(reader);
			if (str != null)
			{
				return JsonConvert.DeserializeObject<ObservableCollection<Message>>(str);
			}

			return null;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			string json = JsonConvert.SerializeObject(value);
			serializer.Serialize(writer, json);
		}
	}

	public class TurnsJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ObservableCollection<Turn>);
		}

		/// <summary>
		/// Turns are built one element at a time because each element's Type value, read as
		/// GameType, is passed with that element to Turn.FromJToken.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var res = new ObservableCollection<Turn>();

			string str = serializer.Deserialize<string>(reader);
			if (str != null)
			{
				var jObjects = JsonConvert.DeserializeObject<JArray>(str);
				foreach (var jObject in jObjects)
				{
					var type = jObject["Type"].ToObject<GameType>();
					var turn = Turn.FromJToken(jObject, type);
					res.Add(turn);
				}
			}

			return res;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			string json = JsonConvert.SerializeObject(value);
			serializer.Serialize(writer, json);
		}
	}
}
