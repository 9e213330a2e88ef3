/*
 * Shows four white promotion pieces from the chess sprite sheet in a row and reports which one the
 * player taps through FigureChosed.
 */
using CocosSharp;
using System;

namespace AllGames_Together.Cocos
{
	internal class PromotionLayer : CCLayerColor
	{
		internal PromotionLayer(CCColor4B? bgcolor = null) : base(bgcolor)
		{
			var touchListener = new CCEventListenerTouchAllAtOnce();
			touchListener.OnTouchesEnded = OnTouchesEnded;
			AddEventListener(touchListener);

			SpriteSheet = new CCSpriteSheet("chess.plist");

			// The sprites sit at y 400 and x 160, 320, 480 and 640, drawn with z-order 1000 above
			// other children.
			_dame = new CCSprite(SpriteSheet.Frames.Find(c => c.TextureFilename.StartsWith("WhiteDame")));
			_dame.Position = new CCPoint(160, 400);
			AddChild(_dame, 1000);

			_turm = new CCSprite(SpriteSheet.Frames.Find(c => c.TextureFilename.StartsWith("WhiteTurm")));
			_turm.Position = new CCPoint(320, 400);
			AddChild(_turm, 1000);

			_laufer = new CCSprite(SpriteSheet.Frames.Find(c => c.TextureFilename.StartsWith("WhiteLaufer")));
			_laufer.Position = new CCPoint(480, 400);
			AddChild(_laufer, 1000);

			_pferd = new CCSprite(SpriteSheet.Frames.Find(c => c.TextureFilename.StartsWith("WhitePferd")));
			_pferd.Position = new CCPoint(640, 400);
			AddChild(_pferd, 1000);
		}

		internal Action<ChessFigures> FigureChosed { get; set; }



		/// <summary>
		/// Only the first touch counts. Its location is tested against each sprite's box in this
		/// layer's coordinates, every box that contains it raises its own callback, and a tap
		/// outside all four does nothing.
		/// </summary>
		private void OnTouchesEnded(System.Collections.Generic.List<CCTouch> ccTouches, CCEvent ccEvent)
		{
			var loc = ccTouches[0].Location;
			if (_dame.BoundingBoxTransformedToParent.ContainsPoint(loc))
			{
				FigureChosed?.Invoke(ChessFigures.Dame);
			}
			if (_turm.BoundingBoxTransformedToParent.ContainsPoint(loc))
			{
				FigureChosed?.Invoke(ChessFigures.Turm);
			}
			if (_laufer.BoundingBoxTransformedToParent.ContainsPoint(loc))
			{
				FigureChosed?.Invoke(ChessFigures.Laufer);
			}
			if (_pferd.BoundingBoxTransformedToParent.ContainsPoint(loc))
			{
				FigureChosed?.Invoke(ChessFigures.Pferd);
			}
		}



		private CCSpriteSheet SpriteSheet { get; set; }

		private readonly CCSprite _dame;
		private readonly CCSprite _turm;
		private readonly CCSprite _laufer;
		private readonly CCSprite _pferd;
	}
}
