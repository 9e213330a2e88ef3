/*
 * Hosts one game's Cocos layer and routes input, sensor readings and game updates to it. The
 * constructor hooks key releases and builds the layer from Game's design resolution. Refresh
 * either redraws that layer when the same game's status or turn count changes, or tears it down
 * and rebuilds it for a different game. Confirm, Back, Redo, pause and resume go to the layer,
 * while accelerometer and sound-level readings are re-raised as this scene's own events.
 */
using AllGames_Together.Helpers;
using AllGames_Together.Interfaces;
using AllGames_Together.Models;
using AllGamesLib.Enums;
using CocosSharp;
using DeviceMotion.Plugin;
using DeviceMotion.Plugin.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AllGames_Together.Cocos
{
	internal class OneScene : CCScene, IScene
	{
		internal event EventHandler<SensorValueChangedEventArgs> MotionSensorValueChanged;
		internal event EventHandler<double> AudioSensorValueChanged;

		internal OneScene(CCGameView window, CocosGame game, IGameActivty callback) : base(window)
		{
			Callback = callback;

			var keyListener = new CCEventListenerKeyboard();
			keyListener.OnKeyReleased += OnKeyReleased;
			AddEventListener(keyListener);

			Game = game;
			AddAppropiateLayer();
		}


		internal CocosGame Game { get; set; }

		/// <summary>
		/// Start and Stop should be paired, since each Start call adds another subscription and
		/// only Stop removes one.
		/// </summary>
		internal void StartMotionSensor(MotionSensorDelay delay)
		{
			CrossDeviceMotion.Current.Start(MotionSensorType.Accelerometer, delay);
			CrossDeviceMotion.Current.SensorValueChanged += CurrentOnSensorValueChanged;
		}

		internal void StopMotionSensor()
		{
			CrossDeviceMotion.Current.Stop(MotionSensorType.Accelerometer);
			CrossDeviceMotion.Current.SensorValueChanged -= CurrentOnSensorValueChanged;
		}

		private bool _isMeasuringVolume;
		private AllGamesLib.Interfaces.ISoundLevel _soundLevel;
		/// <summary>
		/// Polls the sound level every intervall milliseconds on a Xamarin.Forms timer, which keeps
		/// firing while AudioTicked returns true.
		/// </summary>
		internal void StartAudioSensor(int intervall)
		{
			_isMeasuringVolume = true;
			_soundLevel = DependencyService.Get<AllGamesLib.Interfaces.ISoundLevel>();
			_soundLevel.Start();

			Device.StartTimer(TimeSpan.FromMilliseconds(intervall), AudioTicked);
		}

		/// <summary>
		/// After StopAudioSensor clears the flag, the next tick stops the sound source and returns
		/// false to end the timer, so stopping takes effect up to one interval later.
		/// </summary>
		private bool AudioTicked()
		{
			if (_isMeasuringVolume)
			{
				var level = _soundLevel.GetLevel();
				AudioSensorValueChanged?.Invoke(_soundLevel, level);
				return true;
			}

			_soundLevel.Stop();
			return false;
		}

		internal void StopAudioSensor()
		{
			_isMeasuringVolume = false;
		}

		private void CurrentOnSensorValueChanged(object sender, SensorValueChangedEventArgs sensorValueChangedEventArgs)
		{
			MotionSensorValueChanged?.Invoke(sender, sensorValueChangedEventArgs);
		}

		private void AddAppropiateLayer()
		{
			GameView.DesignResolution = new CCSizeI((int)Game.DesignResolution.Width, (int)Game.DesignResolution.Height);
			GameView.ResolutionPolicy = CCViewResolutionPolicy.ShowAll;

			MainLayer = new ChessLayer(this);

			AddChild(MainLayer);
		}



		private OneLayer MainLayer { get; set; }

		internal IGameActivty Callback { get; set; }

		public async Task Confirm()
		{
			await MainLayer.Confirm();
		}

		internal bool Unconfirmed => MainLayer.Unconfirmed;

		internal bool RevertVisible => MainLayer.RevertVisible;

		/// <summary>
		/// Hides the confirm button first, then undoes the pending move only when the layer offers
		/// a revert.
		/// </summary>
		public async Task Back()
		{
			Callback.ShowConfirmButton(false);
			if (MainLayer.RevertVisible)
			{
				await MainLayer.Revert();
			}
		}

		private void OnKeyReleased(CCEventKeyboard ccEventKeyboard)
		{
			if (ccEventKeyboard.Keys == CCKeys.Back)
			{
				Back();
			}
		}

		private GameStatus? _lastGameStatus;
		private int _lastTurnCount;
		/// <summary>
		/// For the same Id, the layer redraws on the first call or when status or turn count differ
		/// from the last redraw. A new turn taking the count from 4 to 5 redraws, while a repeated
		/// update with 5 does not. For another Id, the tracking is reset and the layer is rebuilt,
		/// but it is not refreshed here.
		/// </summary>
		public async Task Refresh(CocosGame cocosGame, bool animate)
		{
			if (string.Equals(cocosGame.Id, Game.Id, StringComparison.Ordinal))
			{
				if (_lastGameStatus.HasValue)
				{
					if (_lastGameStatus.Value != cocosGame.Status || _lastTurnCount != cocosGame.Turns.Count)
					{
						_lastGameStatus = cocosGame.Status;
						_lastTurnCount = cocosGame.Turns.Count;

						await MainLayer.Refresh(animate);
					}
				}
				else
				{
					_lastGameStatus = cocosGame.Status;
					_lastTurnCount = cocosGame.Turns.Count;

					await MainLayer.Refresh(animate);
				}
			}
			else
			{
				_lastGameStatus = null;
				_lastTurnCount = 0;

				RemoveAllChildren(true);
				Game = cocosGame;
				AddAppropiateLayer();
			}
		}

		private bool _lockRedo;

		/// <summary>
		/// _lockRedo drops calls that arrive while an earlier Redo is still awaiting. Redo only
		/// acts when turns exist and the game is ReadyToPlay.
		/// </summary>
		public async Task Redo()
		{
			if (!_lockRedo)
			{
				_lockRedo = true;

				if (Game.Turns.Count > 0 && Game.Status == GameStatus.ReadyToPlay)
				{
					await MainLayer.Redo();
				}

				_lockRedo = false;
			}
		}

		public void PauseGame()
		{
			MainLayer?.PauseGame();
		}

		public void ResumeGame()
		{
			MainLayer?.ResumeGame();
		}
	}
}
