/*
 * Draws an 8 by 8 chess board with CocosSharp, rebuilds it from the game's stored turns and lets
 * the player make one move by touch, which stays pending until it is confirmed or reverted.
 * Initalize places the starting figures and has MakeBoard replay every turn with data, mirroring
 * the rows of the other side's turns outside Local play. A touch goes to OnTouchesEndedTask, whose
 * action depends on the Turn state derived from the selection, promotion and confirm flags. A move
 * changes the spots at once but records their old figures in _revertInfo, so Revert can undo it,
 * while Confirm writes the move into the game's last turn, judges win or draw with GetStatus and
 * asks the scene to save.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using AllGames_Together.Helpers;
using AllGames_Together.Models;
using AllGames_Together.Models.Turns;
using AllGamesLib;
using AllGamesLib.Enums;
using CocosSharp;

namespace AllGames_Together.Cocos
{
  internal class ChessLayer : OneLayer
  {
    private ChessGame Game { get; set; }

    private const int Rows = 8;
    private const int Columns = 8;

    /// <summary>
    /// Slide speed in points per second for MoveChip; a 300 point slide lasts 300 / 600 = 0.5
    /// seconds.
    /// </summary>
    private const float Speed = 600f;

    /// <summary>
    /// Overlay asking for the promotion figure; it is set only while a choice is open and is
    /// cleared by ResetPromotionLayer.
    /// </summary>
    private PromotionLayer _promotionLayer;
    /// <summary>
    /// True from a Bauer reaching its last row until a figure is chosen or the move is reverted;
    /// while it is true the confirm step waits.
    /// </summary>
    private bool MustChoose { get; set; }



    /// <summary>
    /// Indexed [column, row], matching Position[0] and Position[1]; at the start rows 0 and 1 hold
    /// the user's figures and rows 6 and 7 the other side's.
    /// </summary>
    private ChessSpot[,] _chessSpots;
    /// <summary>
    /// Position of the activated spot; null means nothing is selected, which puts Turn in Select.
    /// </summary>
    private int[] SelectedChip { get; set; }

    /// <summary>
    /// Pending move as from-position (Key) and to-position (Value); a default pair with a null Key
    /// means no move is pending, and that is what lets touches through again.
    /// </summary>
    private KeyValuePair<int[], int[]> _unconfirmedTurn;
    /// <summary>
    /// Figure chosen for the pending promotion, or ChessFigures.None when there is none.
    /// </summary>
    private ChessFigures _unconfirmedPromotion;
    /// <summary>
    /// Set once a move is complete, including any promotion choice, and cleared by Confirm or
    /// Revert.
    /// </summary>
    private bool NeedsConfirm { get; set; }
    /// <summary>
    /// Figure that stood on each spot touched by the pending move before it was made, null for a
    /// spot that was empty, so Revert can put them back.
    /// </summary>
    private Dictionary<int[], ChessFigure> _revertInfo = new Dictionary<int[], ChessFigure>(); 

    /// <summary>
    /// Derives the input state in priority order: a pending confirm wins over an open promotion
    /// choice, which wins over selection, so after a promoting move Turn reports Choose until
    /// FigureChosedTask clears MustChoose, then Confirm.
    /// </summary>
    private OneChessTurn Turn
    {
      get
      {
        if (NeedsConfirm)
          return OneChessTurn.Confirm;
        if (MustChoose)
          return OneChessTurn.Choose;
        if (SelectedChip == null)
          return OneChessTurn.Select;
        return OneChessTurn.Move;
      }
    }

    /// <summary>
    /// Sets up the view for the scene's game; the game must be a ChessGame or the cast throws.
    /// Initalize is started without being awaited, so the constructor returns while the last move
    /// may still be animating.
    /// </summary>
    internal ChessLayer(OneScene oneScene)
    {
      OneScene = oneScene;

      Game = (ChessGame)oneScene.Game;
      MustChoose = false;
      SelectedChip = null;

      SpriteSheet = new CCSpriteSheet("chess.plist");
      WindowSize = new CCSize(800, 800);

      var touch = new CCEventListenerTouchAllAtOnce
      {
        OnTouchesEnded = OnTouchesEnded
      };

      CocosHelper.PreloadSoundEffects();

      AddEventListener(touch);

      // Turn is Select at this point, since no flag is set and nothing is selected.
      RefreshStatusText();

      SetBoardBackground();
      Initalize(false, true);

    }

    private void SetBoardBackground()
    {

      // Uses the first sprite sheet frame whose texture file name starts with the bg prefix.
      var sprite = new CCSprite(SpriteSheet.Frames.Find(x => x.TextureFilename.StartsWith("bg")));


      // Anchored at its lower-left corner on the origin so it covers the layer from (0, 0);
      // z-order -100 keeps it below every figure sprite.
      sprite.AnchorPoint = new CCPoint(0, 0);
      sprite.Position = new CCPoint(0, 0);


      AddChild(sprite, -100);
    }

    /// <summary>
    /// Rebuilds the board from scratch: the sprites of every existing spot are removed from the
    /// layer so none are left behind, then a fresh spot array gets the starting position and the
    /// turns are replayed. As async void it cannot be awaited, so the replay and any animation
    /// finish after the caller returns.
    /// </summary>
    private async void Initalize(bool redo, bool animate)
    {


      if (_chessSpots != null)
      {
        for (int i = 0; i < Rows; i++)
        {
          for (int j = 0; j < Columns; j++)
          {
            ChessSpot spot = _chessSpots[i, j];
            if (spot != null)
            {
              if (spot.MoveableSprite != null)
                spot.MoveableSprite.RemoveFromParent();
              if (spot.Sprite != null)
                spot.Sprite.RemoveFromParent();
              if (spot.ActivatedSprite != null)
                spot.ActivatedSprite.RemoveFromParent();
            }
          }
        }
      }

      _chessSpots = new ChessSpot[Rows, Columns];

      InitalizeChessSpots();

      await MakeBoard(redo, animate);
    }

    /// <summary>
    /// Places the starting position: rows 0 and 7 get the back ranks, the user's on row 0, rows 1
    /// and 6 the Bauer rows, the user's on row 1, and every other spot gets a ChessSpot without a
    /// figure, so no array entry stays null.
    /// </summary>
    private void InitalizeChessSpots()
    {
      for (int i = 0; i < Rows; i++)
      {
        for (int j = 0; j < Columns; j++)
        {
          if (j == 0 || j == 7)
          {

            bool isUser = j == 0;
            switch (i)
            {
              case 0:
              case 7:
                _chessSpots[i, j] = new ChessSpot(new[] { i, j }, new ChessFigureTurm(isUser));
                break;
              case 1:
              case 6:
                _chessSpots[i, j] = new ChessSpot(new[] { i, j }, new ChessFigurePferd(isUser));
                break;
              case 2:
              case 5:
                _chessSpots[i, j] = new ChessSpot(new[] { i, j }, new ChessFigureLaufer(isUser));
                break;
              case 3:
                _chessSpots[i, j] = new ChessSpot(new[] { i, j }, new ChessFigureDame(isUser));
                break;
              case 4:
                _chessSpots[i, j] = new ChessSpot(new[] { i, j }, new ChessFigureKonig(isUser));
                break;
            }
          }
          else if (j == 1 || j == 6)
          {
            bool isUser = j == 1;
            _chessSpots[i, j] = new ChessSpot(new[] { i, j }, new ChessFigureBauer(isUser));
          }
          else
          {
            _chessSpots[i, j] = new ChessSpot(new[] { i, j }, null);
          }
        }
      }
    }

    /// <summary>
    /// Replays each turn with valid data, in order, onto the starting position by moving figures
    /// between spots, then renders the result once. With redo set, the board as it stood before the
    /// opponent's last turn is rendered and held for one second before the replay goes on. With
    /// animate set, the last turn with data is then shown sliding from its start spot to its
    /// target.
    /// </summary>
    private async Task MakeBoard(bool redo, bool animate)
    {

      ChessTurn lastTurnFromOpponent = null;
      if (redo)
      {
        lastTurnFromOpponent = (ChessTurn)Game.LastTurnFromOpponent;
      }

      foreach (var turn in Game.Turns)
      {
        if (turn.HasValidData)
        {

          bool user = turn.IsUser;

          int movedX = turn.MovedPiece[0];
          // The other side's turns are stored in that side's own orientation, so outside Local
          // play their row is mirrored: a stored row 3 becomes 7 - 3 = 4 here. In Local play both
          // sides share one board and rows are used as stored.
          int movedY = user ? turn.MovedPiece[1] : 7 - turn.MovedPiece[1];
          if (Game.MultiplayerVariant == MultiplayerVariant.Local)
            movedY = turn.MovedPiece[1];

          int targetX = turn.SetPiece[0];
          int targetY = user ? turn.SetPiece[1] : 7 - turn.SetPiece[1];
          if (Game.MultiplayerVariant == MultiplayerVariant.Local)
            targetY = turn.SetPiece[1];

          var currentSpot = _chessSpots[movedX, movedY];
          var targetSpot = _chessSpots[targetX, targetY];


          var figure = currentSpot.Figure;
          if (redo)
          {
            if (lastTurnFromOpponent != null && turn == lastTurnFromOpponent)
            {

              RenderField();
              // Holds the intermediate board on screen for one second before the remaining turns
              // are applied.
              await Task.Run(async () => await Task.Delay(1000));
            }
          }

          if (figure.Type == ChessFigures.Bauer)
          {
            // A Bauer that changed column onto an empty spot can only have taken en passant, so
            // the passed Bauer behind the target is removed: for a user move to row 5 that is row
            // 4, for the other side's move to row 2 it is row 3.
            if (Math.Abs(targetX - movedX) >= 1)
            {
              if (targetSpot.IsEmpty)
              {
                var missingDirection = user ? -1 : 1;
                var missingEnPassantSpot = _chessSpots[targetX, targetY + missingDirection];
                missingEnPassantSpot.Figure = null;
              }
            }

            // The promotion figure is matched by name against the enum's ToString, ignoring case;
            // a name matching none of the four leaves the Bauer as it is.
            if (!string.IsNullOrEmpty(turn.TransformedPiece))
            {
              if (string.Equals(turn.TransformedPiece, ChessFigures.Dame.ToString(), StringComparison.OrdinalIgnoreCase))
                figure = new ChessFigureDame(user);
              else if (string.Equals(turn.TransformedPiece, ChessFigures.Turm.ToString(), StringComparison.OrdinalIgnoreCase))
                figure = new ChessFigureTurm(user);
              else if (string.Equals(turn.TransformedPiece, ChessFigures.Laufer.ToString(), StringComparison.OrdinalIgnoreCase))
                figure = new ChessFigureLaufer(user);
              else if (string.Equals(turn.TransformedPiece, ChessFigures.Pferd.ToString(), StringComparison.OrdinalIgnoreCase))
                figure = new ChessFigurePferd(user);
            }
          }

          // A captured figure needs no separate step: assigning the moving figure to the target
          // replaces whatever stood there.
          currentSpot.Figure = null;
          targetSpot.Figure = figure;

          // A Konig going from column 4 to column 2 or 6 counts as a rochade, and the figure in
          // corner column 0 or 7 of the same row moves to column 3 or 5.
          if (figure.Type == ChessFigures.Konig)
          {
            bool rochadeNeedsMovingLeft = movedX == 4 && targetX == 2;
            bool rochadeNeedsMovingRight = movedX == 4 && targetX == 6;
            bool rochadehappend = rochadeNeedsMovingLeft || rochadeNeedsMovingRight;

            if (rochadehappend)
            {
              var rochadeStartSpot = rochadeNeedsMovingLeft ? _chessSpots[0, movedY] : _chessSpots[7, movedY];
              var rochadeTargetSpot = rochadeNeedsMovingLeft ? _chessSpots[3, movedY] : _chessSpots[5, movedY];

              var rochadeFigure = rochadeStartSpot.Figure;
              rochadeStartSpot.Figure = null;
              rochadeTargetSpot.Figure = rochadeFigure;
            }
          }
        }
      }

      RenderField();

      // Only the last turn with data is animated: its target spot is marked activated and gets a
      // freshly built sprite, which is then slid in from the start spot.
      if (Game.Turns.Count > 0 && animate)
      {

        ChessTurn lastTurn = (ChessTurn)Game.LastTurnWithData;
        if (lastTurn != null)
        {
          bool user = lastTurn.IsUser;

          int movedX = lastTurn.MovedPiece[0];
          int movedY = user ? lastTurn.MovedPiece[1] : 7 - lastTurn.MovedPiece[1];
          if (Game.MultiplayerVariant == MultiplayerVariant.Local)
            movedY = lastTurn.MovedPiece[1];

          int targetX = lastTurn.SetPiece[0];
          int targetY = user ? lastTurn.SetPiece[1] : 7 - lastTurn.SetPiece[1];
          if (Game.MultiplayerVariant == MultiplayerVariant.Local)
            targetY = lastTurn.SetPiece[1];

          ChessSpot currentSpot = _chessSpots[movedX, movedY];
          ChessSpot targetSpot = _chessSpots[targetX, targetY];

          targetSpot.Activated = true;
          targetSpot.RefreshSprite(this, SpriteSheet);

          // The replay already drew the figure on its target; putting the sprite back on the start
          // location lets MoveChip show the move.
          targetSpot.Sprite.Position = currentSpot.Location;

          await MoveChip(targetSpot.Sprite, targetSpot.Location);
        }
      }
    }

    /// <summary>
    /// Rebuilds each spot's sprites from its current figure and flags, skipping null entries.
    /// </summary>
    private void RenderField()
    {
      for (int i = 0; i < Rows; i++)
      {
        for (int j = 0; j < Columns; j++)
        {
          ChessSpot spot = _chessSpots[i, j];
          spot?.RefreshSprite(this, SpriteSheet);
        }
      }
    }

    /// <summary>
    /// Marks the move as awaiting confirmation, then either confirms at once when the user has
    /// AutoConfirm on, or shows the scene's confirm button and leaves the move pending until
    /// Confirm is called.
    /// </summary>
    private async Task ShowConfirmWhenNeeded()
    {
      NeedsConfirm = true;

      if (User.Current.AutoConfirm)
      {
        await Confirm();
      }
      else
      {
        OneScene.Callback.ShowConfirmButton(true);
      }
    }

    /// <summary>
    /// Hit box for touches: a 100 by 100 square centred on the spot, so a spot at (150, 250)
    /// answers touches with X from 100 to 200 and Y from 200 to 300.
    /// </summary>
    private CCRect CenteredRectangle(ChessSpot chessSpot)
    {
      return new CCRect(chessSpot.Location.X - 50, chessSpot.Location.Y - 50, 100, 100);
    }

    /// <summary>
    /// Touch callback from the listener; all the work happens in OnTouchesEndedTask.
    /// </summary>
    private async void OnTouchesEnded(List<CCTouch> ccTouches, CCEvent ccEvent)
    {
      await OnTouchesEndedTask(ccTouches, ccEvent);
    }

    /// <summary>
    /// The player to move owns Game.LastTurn, so a spot belongs to that player when its IsUser
    /// matches LastTurn.IsUser; SpotBelongsToOpponent gives the exact negation for the same spot.
    /// </summary>
    private bool SpotBelongsToCurrentPlayer(ChessSpot spot)
    {
      if (Game.LastTurn.IsUser && spot.IsUser)
        return true;
      if (!Game.LastTurn.IsUser && !spot.IsUser)
        return true;
      return false;
    }

    private bool SpotBelongsToOpponent(ChessSpot spot)
    {
      if (Game.LastTurn.IsUser && !spot.IsUser)
        return true;
      if (!Game.LastTurn.IsUser && spot.IsUser)
        return true;
      return false;
    }

    /// <summary>
    /// Tells whether a Bauer landing on targetSpot has reached its last row: row 7 for the user's
    /// side, and row 0 for the other side only in Local play, where that side moves down the shared
    /// board.
    /// </summary>
    private bool CreatedPromotion(ChessSpot targetSpot)
    {
      if (Game.LastTurn.IsUser && targetSpot.Position[1] == 7)
        return true;

      if (!Game.LastTurn.IsUser && targetSpot.Position[1] == 0 && Game.MultiplayerVariant == MultiplayerVariant.Local)
        return true;

      return false;
    }

    /// <summary>
    /// Handles one finished touch, using only the first touch point and the Turn state taken before
    /// the scan. Every spot is walked, and the first spot whose hit box holds the touch and whose
    /// state fits the current Turn is acted on before returning; a touch on no fitting spot changes
    /// nothing.
    /// </summary>
    private async Task OnTouchesEndedTask(List<CCTouch> ccTouches, CCEvent ccEvent)
    {
      // Block if game has finished or a turn is still waiting for confirmation.
      if (Game.Status != GameStatus.ReadyToPlay || _unconfirmedTurn.Key != null)
      {
        return;
      }

      // Get current turn
      OneChessTurn turn = Turn;

      // Get touch position
      var touchPosition = ccTouches[0].Location;

      // Iterate Field and check if user tapped a chess piece.
      for (int i = 0; i < Rows; i++)
      {
        for (int j = 0; j < Columns; j++)
        {
          ChessSpot targetSpot = _chessSpots[i, j];

          if (targetSpot == null)
          {
            continue;
          }

          switch (turn)
          {
            // In Move state a touch may land on a marked target to make the move, on the selected
            // figure to deselect it, or on another own figure to switch the selection; each spot
            // is tested in that order.
            case OneChessTurn.Move:
              // Check if spot is moveable
              if (targetSpot.Moveable)
              {
                // Check if we pressed target spot.
                CCRect rect = CenteredRectangle(targetSpot);
                if (rect.ContainsPoint(touchPosition))
                {

                  ChessSpot selectedSpot = _chessSpots[SelectedChip[0], SelectedChip[1]];

                  // Clear sprite
                  selectedSpot.Activated = false;
                  selectedSpot.RefreshSprite(this, SpriteSheet);

                  // Clear Seletion
                  SelectedChip = null;

                  // Save information for revert.
                  _revertInfo[selectedSpot.Position] = selectedSpot.Figure;
                  _revertInfo[targetSpot.Position] = targetSpot.Figure;


                  // Storing the pending move also blocks further touches through the check at the
                  // top until Confirm or Revert resets it.
                  _unconfirmedTurn = new KeyValuePair<int[], int[]>(selectedSpot.Position, targetSpot.Position);

                  var figureToMove = selectedSpot.Figure;
                  var spriteToMove = selectedSpot.Sprite;

                  // Decided before the figures move, because afterwards the target is no longer
                  // empty: a Bauer changing column onto an empty spot is taking en passant.
                  bool enpassant = figureToMove.Type == ChessFigures.Bauer
                    && Math.Abs(targetSpot.Position[0] - selectedSpot.Position[0]) >= 1
                    && targetSpot.IsEmpty;

                  // The sprite object travels with the figure to the target spot, and a captured
                  // figure's sprite is removed from the layer first.
                  selectedSpot.Sprite = null;
                  selectedSpot.Figure = null;

                  if (targetSpot.Sprite != null)
                    targetSpot.Sprite.RemoveFromParent();

                  targetSpot.Sprite = spriteToMove;
                  targetSpot.Figure = figureToMove;

                  // Clears all target markers; the selection is already gone, so
                  // ShowMoveableChessSpots later draws none.
                  ResetMoveable();

                  // The figure slides first; in a rochade the corner figure only follows once this
                  // slide completes.
                  await MoveChip(spriteToMove, targetSpot.Location);

                  // Do rochade movement if needed
                  if (figureToMove.Type == ChessFigures.Konig)
                  {
                    // Same rochade rule as in MakeBoard; the corner and landing spots are both
                    // recorded in _revertInfo before the figure and its sprite are carried over.
                    bool rochadeNeedsMovingLeft = selectedSpot.Position[0] == 4 && targetSpot.Position[0] == 2;
                    bool rochadeNeedsMovingRight = selectedSpot.Position[0] == 4 && targetSpot.Position[0] == 6;
                    bool rochadehappend = rochadeNeedsMovingLeft || rochadeNeedsMovingRight;

                    if (rochadehappend)
                    {
                      var rochadeStartSpot = rochadeNeedsMovingLeft ? _chessSpots[0, selectedSpot.Position[1]] : _chessSpots[7, selectedSpot.Position[1]];
                      var rochadeTargetSpot = rochadeNeedsMovingLeft ? _chessSpots[3, selectedSpot.Position[1]] : _chessSpots[5, selectedSpot.Position[1]];

                      _revertInfo[rochadeStartSpot.Position] = rochadeStartSpot.Figure;
                      _revertInfo[rochadeTargetSpot.Position] = rochadeTargetSpot.Figure;

                      var rochadeFigure = rochadeStartSpot.Figure;
                      var rochadeSprite = rochadeStartSpot.Sprite;

                      rochadeStartSpot.Figure = null;
                      rochadeStartSpot.Sprite = null;


                      rochadeTargetSpot.Figure = rochadeFigure;
                      rochadeTargetSpot.Sprite = rochadeSprite;

                      await MoveChip(rochadeSprite, rochadeTargetSpot.Location);
                    }
                  }

                  // Check Enpassant
                  if (figureToMove.Type == ChessFigures.Bauer)
                  {

                    // Check if it is enpassant.
                    if (enpassant)
                    {

                      // The passed pawn stands on the mover's starting row. For example, a pawn
                      // moving from row 4 to row 5 takes the pawn on row 4 of the target column.
                      var missingEnPassantSpot = _chessSpots[targetSpot.Position[0], selectedSpot.Position[1]];
                      // The passed Bauer is recorded for Revert before its spot is emptied and
                      // refreshed.
                      _revertInfo[missingEnPassantSpot.Position] = missingEnPassantSpot.Figure;

                      missingEnPassantSpot.Figure = null;
                      missingEnPassantSpot.RefreshSprite(this, SpriteSheet);
                    }

                    // Check if bauer needs to transform itself 
                    if (CreatedPromotion(targetSpot))
                    {
                      // A promotion postpones the confirm step: the overlay opens, and
                      // FigureChosedTask asks for confirmation after the choice.
                      MustChoose = true;
                      RequestPromotion();
                    }
                  }


                  if (!MustChoose)
                  {
                    await ShowConfirmWhenNeeded();
                  }
                  // With SelectedChip now null this only clears markers, and the status text then
                  // shows the new Choose, Confirm or Select state.
                  ShowMoveableChessSpots();
                  RefreshStatusText();

                  return;
                }
              }
              // Touches the activated figure again, unselect it.
              else if (targetSpot.Activated && !targetSpot.IsEmpty && SpotBelongsToCurrentPlayer(targetSpot))
              {
                CCRect rect = CenteredRectangle(targetSpot);
                if (rect.ContainsPoint(touchPosition))
                {
                  targetSpot.Activated = false;
                  SelectedChip = null;
                  targetSpot.RefreshSprite(this, SpriteSheet);

                  ShowMoveableChessSpots();
                  RefreshStatusText();
                  return;
                }
              }
              // Touches his own figure
              else if (!targetSpot.IsEmpty && SpotBelongsToCurrentPlayer(targetSpot))
              {

                CCRect rect = CenteredRectangle(targetSpot);
                if (rect.ContainsPoint(touchPosition))
                {

                  // In Move state SelectedChip is always set, so the previous selection is
                  // deactivated before the touched spot becomes the active one.
                  var oldTarget = _chessSpots[SelectedChip[0], SelectedChip[1]];
                  oldTarget.Activated = false;
                  oldTarget.RefreshSprite(this, SpriteSheet);

                  targetSpot.Activated = true;
                  SelectedChip = targetSpot.Position;
                  targetSpot.RefreshSprite(this, SpriteSheet);

                  ShowMoveableChessSpots();
                  RefreshStatusText();

                  return;
                }
              }
              break;
            // With nothing selected, only a touch on a figure of the player to move does anything:
            // the spot is activated, stored as the selection and its targets are drawn.
            case OneChessTurn.Select:
              // Touches his own figure

              // Check if is not empty.
              if (!targetSpot.IsEmpty && SpotBelongsToCurrentPlayer(targetSpot))
              {

                CCRect rect = CenteredRectangle(targetSpot);
                if (rect.ContainsPoint(touchPosition))
                {
                  targetSpot.Activated = true;
                  SelectedChip = targetSpot.Position;
                  targetSpot.RefreshSprite(this, SpriteSheet);

                  ShowMoveableChessSpots();
                  RefreshStatusText();
                  return;
                }
              }
              break;
          }
        }
      }
    }

    /// <summary>
    /// Opens the promotion overlay as a nearly opaque black layer (alpha 230 of 255) at z-order
    /// 10000, above the board and figures; its FigureChosed event leads back here.
    /// </summary>
    private void RequestPromotion()
    {
      _promotionLayer = new PromotionLayer(new CCColor4B(0, 0, 0, 230));
      _promotionLayer.FigureChosed += FigureChosed;
      AddChild(_promotionLayer, 10000);
    }

    private async void FigureChosed(ChessFigures chosedFigure)
    {
      await FigureChosedTask(chosedFigure);
    }

    /// <summary>
    /// Closes the overlay, records the choice for Confirm and replaces the figure on the pending
    /// move's target spot with a new figure of the same side. A value other than Turm, Laufer,
    /// Pferd or Dame throws after the overlay is closed and MustChoose cleared, but before anything
    /// is confirmed.
    /// </summary>
    private async Task FigureChosedTask(ChessFigures chosedFigure)
    {
      DebugHelper.Log(chosedFigure);
      ResetPromotionLayer();
      MustChoose = false;
      _unconfirmedPromotion = chosedFigure;

      ChessSpot spotToPromote = _chessSpots[_unconfirmedTurn.Value[0], _unconfirmedTurn.Value[1]];
      switch (chosedFigure)
      {
        case ChessFigures.Turm:
          spotToPromote.Figure = new ChessFigureTurm(spotToPromote.IsUser);
          break;
        case ChessFigures.Laufer:
          spotToPromote.Figure = new ChessFigureLaufer(spotToPromote.IsUser);
          break;
        case ChessFigures.Pferd:
          spotToPromote.Figure = new ChessFigurePferd(spotToPromote.IsUser);
          break;
        case ChessFigures.Dame:
          spotToPromote.Figure = new ChessFigureDame(spotToPromote.IsUser);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(chosedFigure));
      }

      spotToPromote.RefreshSprite(this, SpriteSheet);

      await ShowConfirmWhenNeeded();

      RefreshStatusText();
    }

    private void ResetPromotionLayer()
    {
      if (_promotionLayer != null)
      {
        _promotionLayer.RemoveFromParent();
        _promotionLayer = null;
      }
    }

    /// <summary>
    /// Clears all markers and then, only while the game is playable and a figure is selected, asks
    /// that figure for its reachable positions for the player to move and marks each one Moveable.
    /// A selected spot without a figure gets no markers.
    /// </summary>
    private void ShowMoveableChessSpots()
    {
      ResetMoveable();

      if (Game.Status == GameStatus.ReadyToPlay && Turn == OneChessTurn.Move)
      {

        var currentSpot = _chessSpots[SelectedChip[0], SelectedChip[1]];
        if (currentSpot.Figure != null)
        {
          List<int[]> moveablePositions = currentSpot.Figure.MoveablePositions(currentSpot.Position, _chessSpots, Game, Game.LastTurn.IsUser);
          foreach (var moveablePosition in moveablePositions)
          {
            var moveableSpot = _chessSpots[moveablePosition[0], moveablePosition[1]];
            moveableSpot.Moveable = true;

            moveableSpot.RefreshSprite(this, SpriteSheet);
          }
        }
      }
    }

    /// <summary>
    /// Drops any pending move, then rebuilds the board from the stored turns; Initalize is not
    /// awaited, so the returned task completes before the rebuild does.
    /// </summary>
    internal override async Task Refresh(bool animate)
    {
      await Revert();
      Initalize(false, animate);
    }

    /// <summary>
    /// Like Refresh, but replays with redo set and no final slide, so the opponent's last move
    /// shows through the one-second pause in MakeBoard.
    /// </summary>
    internal override async Task Redo()
    {
      await Revert();
      Initalize(true, false);
    }

    /// <summary>
    /// Undoes the pending move: each spot in _revertInfo gets its old figure back, null for one
    /// that was empty, and loses its activated and moveable flags. All pending state is then reset,
    /// so Turn falls back to Select, touches are accepted again and the confirm button is hidden;
    /// with nothing recorded only this state is reset.
    /// </summary>
    internal override async Task Revert()
    {
      NeedsConfirm = false;
      MustChoose = false;

      foreach (var revertChanges in _revertInfo)
      {
        var revertChangedSpot = _chessSpots[revertChanges.Key[0], revertChanges.Key[1]];
        revertChangedSpot.Figure = revertChanges.Value;

        revertChangedSpot.Activated = false;
        revertChangedSpot.Moveable = false;
        revertChangedSpot.RefreshSprite(this, SpriteSheet);
      }

      _revertInfo = new Dictionary<int[], ChessFigure>();

      ResetPromotionLayer();

      _unconfirmedPromotion = ChessFigures.None;
      _unconfirmedTurn = new KeyValuePair<int[], int[]>();

      ShowMoveableChessSpots();
      RefreshStatusText();
      OneScene.Callback.ShowConfirmButton(false);
    }

    /// <summary>
    /// Clears the Moveable flag and removes the marker sprite of every marked spot; unmarked spots
    /// are left alone.
    /// </summary>
    private void ResetMoveable()
    {
      for (int i = 0; i < Rows; i++)
      {
        for (int j = 0; j < Columns; j++)
        {
          var current = _chessSpots[i, j];
          if (current != null && current.Moveable)
          {
            current.Moveable = false;
            if (current.MoveableSprite != null)
              current.MoveableSprite.RemoveFromParent();
          }
        }
      }
    }

    /// <summary>
    /// Slides a sprite at constant speed: the duration is the straight-line distance divided by
    /// Speed, so a 100 point step takes 1/6 second. Any action still running on the sprite is
    /// stopped first, and the drop sound plays once the slide has ended.
    /// </summary>
    private async Task MoveChip(CCSprite sprite, CCPoint targetPoint)
    {
      double distance =
      Math.Sqrt(Math.Pow(targetPoint.X - sprite.PositionX, 2) +
      Math.Pow(targetPoint.Y - sprite.PositionY, 2));

      var moveAction = new CCMoveTo((float)(distance / Speed), targetPoint);

      sprite.StopAllActions();
      await sprite.RunActionAsync(moveAction);

      CocosHelper.PlayEffect(SoundEffect.drop, OneScene.Callback);
    }

    /// <summary>
    /// Judges the board after the pending move from the opponent's side: whether any opponent
    /// figure has a reachable position, whether an opponent Konig stands in check, and what
    /// material is left on both sides together. Check without moves gives Won, no moves without
    /// check gives Even, and a board with no Bauer, Turm or Dame and at most one Laufer or Pferd
    /// also gives Even; otherwise Playable. A figure type outside these six throws.
    /// </summary>
    private CocosGameStatus GetStatus()
    {
      bool hasPawn = false;
      bool hasTower = false;
      int smallFiguresAmount = 0;

      bool youHaveMoveablePieces = false;

      bool check = false;
      for (int i = 0; i < Rows; i++)
      {
        for (int j = 0; j < Columns; j++)
        {
          ChessSpot current = _chessSpots[i, j];
          if (current.IsEmpty)
            continue;

          // Check if you have moveable pieces
          if (!youHaveMoveablePieces)
          {
            // The move search stops once one opponent figure with a reachable position is found.
            if (SpotBelongsToOpponent(current) && current.Figure.MoveablePositions(current.Position, _chessSpots, Game, current.IsUser).Count > 0)
            {
              youHaveMoveablePieces = true;
            }
          }

          switch (current.Figure.Type)
          {

            case ChessFigures.Bauer:
              hasPawn = true;
              break;
            case ChessFigures.Konig:
              if (SpotBelongsToOpponent(current) && current.Figure.IsSchach(i, j, current.IsUser, _chessSpots))
              {
                check = true;
              }
              break;
            case ChessFigures.Turm:
              hasTower = true;
              break;
            case ChessFigures.Laufer:
              smallFiguresAmount++;
              break;
            case ChessFigures.Pferd:
              smallFiguresAmount++;
              break;
            case ChessFigures.Dame:
              // A Dame counts like a Turm here, so either one keeps the game out of the material
              // draw.
              hasTower = true;
              break;
            default:
              throw new ArgumentOutOfRangeException();
          }
        }
      }

      // Someone has won
      if (check && !youHaveMoveablePieces)
      {
        return CocosGameStatus.Won;
      }

      if (!youHaveMoveablePieces)
        return CocosGameStatus.Even;


      // Example: with only both Konig and one Laufer left, smallFiguresAmount is 1 and the result
      // is Even; with two Pferd it is 2 and the game stays Playable.
      if (!hasPawn && !hasTower && smallFiguresAmount <= 1)
        return CocosGameStatus.Even;

      return CocosGameStatus.Playable;
    }

    /// <summary>
    /// Writes the pending move into Game.LastTurn, judges the result and saves. Won and Even first
    /// set the turn's SpecialTurn, Won also playing the win sound, then jump to the common path,
    /// which adds any promotion, clears the pending state and hides the confirm button before
    /// TrySafeGame is awaited.
    /// </summary>
    internal override async Task Confirm()
    {
      ChessTurn chessTurn = (ChessTurn)Game.LastTurn;

      // The positions are saved in this board's own orientation; MakeBoard mirrors them back
      // for the opponent. They are stored before the status is judged, so that the opponent's
      // en passant reply to this move is seen.
      chessTurn.MovedPiece = _unconfirmedTurn.Key;
      chessTurn.SetPiece = _unconfirmedTurn.Value;

      CocosGameStatus status = GetStatus();


      switch (status)
      {
        case CocosGameStatus.Won:
          chessTurn.SpecialTurn = SpecialTurn.Win;
          CocosHelper.PlayEffect(SoundEffect.won, OneScene.Callback);
          goto case CocosGameStatus.Playable;
        case CocosGameStatus.Even:
          chessTurn.SpecialTurn = SpecialTurn.AcceptEven;
          goto case CocosGameStatus.Playable;
        case CocosGameStatus.Playable:
          if (_unconfirmedPromotion != ChessFigures.None)
          {
            chessTurn.TransformedPiece = _unconfirmedPromotion.ToString();
          }

          _unconfirmedTurn = new KeyValuePair<int[], int[]>();
          _unconfirmedPromotion = ChessFigures.None;
          NeedsConfirm = false;


          OneScene.Callback.ShowConfirmButton(false);
          RefreshStatusText();

          await OneScene.Callback.TrySafeGame();
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// True only while a move is stored and its confirmation is still open; while a promotion
    /// choice is open NeedsConfirm is still false, so this reports false.
    /// </summary>
    internal override bool Unconfirmed
    {
      get
      {
        return _unconfirmedTurn.Key != null && NeedsConfirm;
      }
    }

    /// <summary>
    /// Picks the prompt for the current Turn; Confirm returns its text alone, while the others end
    /// with a full stop online, or otherwise with a comma, the name of the player to move and a
    /// full stop.
    /// </summary>
    protected override async Task<string> GetTurnText()
    {

      StringBuilder sb = new StringBuilder();
      switch (Turn)
      {
        case OneChessTurn.Move:
          sb.Append(AppResources.Move_your_piece);
          break;
        case OneChessTurn.Choose:
          sb.Append(AppResources.Choose_your_promotion);
          break;
        case OneChessTurn.Select:
          sb.Append(AppResources.Select_your_piece);
          break;
        case OneChessTurn.Confirm:
          return AppResources.Confirm_your_turn_;
      }

      sb.Append(Game.MultiplayerVariant == MultiplayerVariant.Online ? "." : $", {Game.LastTurn.GetName(Game)}.");

      return sb.ToString();
    }
  }
}
