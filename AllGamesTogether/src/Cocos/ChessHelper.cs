using System;
using System.Collections.Generic;
using System.Linq;
using AllGamesLib.Enums;
using AllGames_Together.Helpers;
using AllGames_Together.Models;
using AllGames_Together.Models.Turns;
using CocosSharp;

namespace AllGames_Together.Cocos
{
    /// <summary>
    /// Helper-Class for ChessFigures
    /// Containes general helper-methods
    /// </summary>
    internal abstract class ChessFigure
    {
        /// <param name="isUser">Flag which represents if the figure belongs to the user (bottom of the screen) or to the opponent (top of the screen)</param>
        protected ChessFigure(bool isUser)
        {
            IsUser = isUser;
        }

        /// <summary>
        /// Type of the figure 
        /// </summary>
        internal abstract ChessFigures Type { get; }
        /// <summary>
        /// Flag which represents if the figure belongs to the user (bottom of the screen) or to the opponent (top of the screen)
        /// </summary>
        internal bool IsUser { get; set; }

        /// <summary>
        /// Returns a list of all coordinates where the figure can be moved to, without causing a 'Schach'
        /// </summary>
        /// <param name="currentPosition">Current position of the selected figure (array with coordinates)</param>
        /// <param name="board">Current representation of the board with all spots and the placed figures</param>
        /// <param name="game">General game data</param>
        /// <param name="user">Flag which represents if this calculation is for the user or the oppoent</param>
        /// <returns></returns>
        internal abstract List<int[]> MoveablePositions(int[] currentPosition, ChessSpot[,] board, ChessGame game, bool user);

        /// <summary>
        /// Flag which represents if an action of a figure would cause a 'Schach'
        /// All changes on the board will be reverted after the calculation
        /// </summary>
        /// <param name="currentPosition">Current position of the figure which would be moved (array with coordinates)</param>
        /// <param name="possiblePositionX">X-Value of the position where the figure would be moved (for 'Schach'-Calculation)</param>
        /// <param name="possiblePositionY">Y-Value of the position where the figure would be moved (for 'Schach'-Calculation)</param>
        /// <param name="rochadeLeft">Flag which representes if the action is a leftside rochade</param>
        /// <param name="rochadeRight">Flag which representes if the action is a rightside rochade</param>
        /// <param name="enpassant">Flag which representes if the action is a enpassant</param>
        /// <param name="board">Current representation of the board with all spots and the placed figures</param>
        /// <param name="user">Flag which represents if this calculation is for the user or the oppoent</param>
        /// <returns>Returns if the action would cause a 'Schach'</returns>
        internal bool WouldCauseSchach(int[] currentPosition, int possiblePositionX, int possiblePositionY,
            bool rochadeLeft, bool rochadeRight, bool enpassant, ChessSpot[,] board, bool user)
        {
            // The keys are the spots' own Position arrays, so the default reference comparison
            // never merges two spots; when a castling rook spot coincides with a spot already
            // recorded, the first saved figure still gets restored because the same array
            // reference overwrites the same key with the value it had at the start.
            var oldSituation = new Dictionary<int[], ChessFigure>();

            ChessSpot currentSpot = board[currentPosition[0], currentPosition[1]];
            ChessSpot possibleSpot = board[possiblePositionX, possiblePositionY];

            // Both spots are saved before anything moves, so the restore loop can put back a
            // captured figure as well as the moving one.
            oldSituation[currentSpot.Position] = currentSpot.Figure;
            oldSituation[possibleSpot.Position] = possibleSpot.Figure;

            ChessFigure currentFigure = currentSpot.Figure;
            currentSpot.Figure = null;
            possibleSpot.Figure = currentFigure;

            // Castling is simulated only as far as the rook jump: rook from column 0 to 3 on the
            // left side, or from 7 to 5 on the right side, on the back row of the moving side.
            if (rochadeLeft || rochadeRight) //own the entire rochade-calcluation to the current figure, because just the king is moved in this method. 
            {
                // The user's back row is row 0 and the opponent's is row 7, matching the pawn
                // start rows 1 and 6.
                int y = user ? 0 : 7;

                ChessSpot rochadeStartSpot = rochadeLeft ? board[0, y] : board[7, y];
                ChessSpot rochadeTargetSpot = rochadeLeft ? board[3, y] : board[5, y];
                oldSituation[rochadeStartSpot.Position] = rochadeStartSpot.Figure;
                oldSituation[rochadeTargetSpot.Position] = rochadeTargetSpot.Figure;

                ChessFigure rochadeFigure = rochadeStartSpot.Figure;
                rochadeStartSpot.Figure = null;
                rochadeTargetSpot.Figure = rochadeFigure;
            }

            // The captured pawn stands beside the target, one row back from the direction of
            // travel; for the user moving up (+1) that is target row minus 1, e.g. target (3,5)
            // removes the pawn at (3,4).
            if (enpassant) //own the entire enpassant-calcluation to the current figure, because just the bauer is moved in this method. 
            {
                int yModifier = user ? -1 : 1;

                ChessSpot enpassantSpot = board[possiblePositionX, possiblePositionY + yModifier];
                oldSituation[enpassantSpot.Position] = enpassantSpot.Figure;
                enpassantSpot.Figure = null;
            }

            // The check test runs on the temporarily changed board; every spot touched above must
            // be restored afterwards or the live board keeps the simulated move.
            bool result = IsSchach(board, user);

            // Restoring goes through the Figure setter, so a spot whose figure type and owner end
            // up unchanged is not marked for a sprite refresh.
            foreach (var oldSpotFigure in oldSituation)
            {
                board[oldSpotFigure.Key[0], oldSpotFigure.Key[1]].Figure = oldSpotFigure.Value;
            }

            return result;
        }

        /// <summary>
        /// Calculates if any figure in the given direction is causing Schach to the king
        /// </summary>
        /// <param name="initialX">Initial position of the king</param>
        /// <param name="initialY">Initial position of the king</param>
        /// <param name="xModifier">Evaluation direction on the x-Axis (- or +)</param>
        /// <param name="yModifier">Evaluation direction on the y-Axis (- or +)</param>
        /// <param name="firstAllowedTypes">Figures which are allowed to be on the first position and which causes Schach</param>
        /// <param name="allowedTypes">All other figures which causes Schach</param>
        /// <param name="board">Current representation of the board with all spots and the placed figures</param>
        /// <param name="user">Flag which represents if this calculation is for the user or the oppoent</param>
        /// <returns>Returns if a figure in the given direction attacks the king, so it causes a 'Schach'</returns>
        private bool CheckSchachForLine(int initialX, int initialY, int xModifier, int yModifier,
            ChessFigures[] firstAllowedTypes, ChessFigures[] allowedTypes, ChessSpot[,] board, bool user)
        {
            // Walks outward from the king one step at a time in a fixed direction, stopping at the
            // first figure found; only an opponent figure of a matching type gives check.
            bool first = true;
            int posX = initialX + xModifier;
            int posY = initialY + yModifier;

            while (posX < 8 && posX >= 0 && posY < 8 && posY >= 0)
            {
                ChessSpot spot = board[posX, posY];

                var figure = spot.Figure;
                if (figure != null)
                {
                    // The first figure met blocks the line whether friend or foe, so any figure
                    // further out can never give check.
                    if (figure.IsUser != user)
                    {
                        // firstAllowedTypes counts only on the adjacent square, e.g. the king one
                        // step away or a pawn diagonally in front.
                        if (first)
                            if (firstAllowedTypes != null &&
                                firstAllowedTypes.Any(t => t == figure.Type))
                                return true;
                        if (allowedTypes != null && allowedTypes.Any(t => t == figure.Type))
                            return true;
                    }

                    return false;
                }

                posX += xModifier;
                posY += yModifier;

                // A null allowedTypes limits the walk to a single step, which is how the knight
                // jumps are checked with the same routine.
                if (allowedTypes == null) //only the first spot should be evaluated for specific types!
                    return false;

                first = false;
            }

            return false;
        }

        /// <summary>
        /// Checks if the figure at the given position would cause a 'Schach'
        /// </summary>
        /// <param name="x">X-Value of the position of the figure</param>
        /// <param name="y">Y-Value of the position of the figure</param>
        /// <param name="user">Flag which represents if this calculation is for the user or the oppoent</param>
        /// <param name="board">Current representation of the board with all spots and the placed figures</param>
        /// <returns>Returns if the action would cause a 'Schach'</returns>
        internal bool IsSchach(int x, int y, bool user, ChessSpot[,] board)
        {
            //XPlus
            if (CheckSchachForLine(x, y, 1, 0, new[] {ChessFigures.Konig},
                new[] {ChessFigures.Dame, ChessFigures.Turm}, board, user))
                return true;

            //XMinus   
            if (CheckSchachForLine(x, y, -1, 0, new[] {ChessFigures.Konig},
                new[] {ChessFigures.Dame, ChessFigures.Turm}, board, user))
                return true;

            //YPlus
            if (CheckSchachForLine(x, y, 0, 1, new[] {ChessFigures.Konig},
                new[] {ChessFigures.Dame, ChessFigures.Turm}, board, user))
                return true;

            //YMinus  
            if (CheckSchachForLine(x, y, 0, -1, new[] {ChessFigures.Konig},
                new[] {ChessFigures.Dame, ChessFigures.Turm}, board, user))
                return true;

            // A pawn checks from the diagonals in front of the king as seen from the pawn's side:
            // above the user's king (y+1), below the opponent's king (y-1).
            ChessFigures pawnAbove = user ? ChessFigures.Bauer : ChessFigures.Konig;
            ChessFigures pawnBelow = user ? ChessFigures.Konig : ChessFigures.Bauer;

            //XPlusYPlus = Top Right
            if (CheckSchachForLine(x, y, 1, 1, new[] {ChessFigures.Konig, pawnAbove},
                new[] {ChessFigures.Dame, ChessFigures.Laufer}, board, user)) return true;

            //XMinusYPlus = Top Left
            if (CheckSchachForLine(x, y, -1, 1, new[] {ChessFigures.Konig, pawnAbove},
                new[] {ChessFigures.Dame, ChessFigures.Laufer}, board, user))
                return true;

            //XPlusYMinus = Bottom Right
            if (CheckSchachForLine(x, y, 1, -1, new[] {ChessFigures.Konig, pawnBelow}, new[] {ChessFigures.Dame, ChessFigures.Laufer},
                board, user))
                return true;

            //XMinusYMinus = Bottom Left
            if (CheckSchachForLine(x, y, -1, -1, new[] {ChessFigures.Konig, pawnBelow},
                new[] {ChessFigures.Dame, ChessFigures.Laufer}, board, user))
                return true;

            //XPlusYPlusTwo = Pferd
            if (CheckSchachForLine(x, y, 1, 2, new[] {ChessFigures.Pferd}, null, board, user))
                return true;

            //XPlusTwoYPlus = Pferd
            if (CheckSchachForLine(x, y, 2, 1, new[] {ChessFigures.Pferd}, null, board, user))
                return true;

            //XPlusTwoYMinus = Pferd
            if (CheckSchachForLine(x, y, 2, -1, new[] {ChessFigures.Pferd}, null, board, user))
                return true;

            //XPlusYMinusTwo = Pferd
            if (CheckSchachForLine(x, y, 1, -2, new[] {ChessFigures.Pferd}, null, board, user))
                return true;

            //XMinusYMinusTwo = Pferd
            if (CheckSchachForLine(x, y, -1, -2, new[] {ChessFigures.Pferd}, null, board, user))
                return true;

            //XMinusTwoYMinus = Pferd
            if (CheckSchachForLine(x, y, -2, -1, new[] {ChessFigures.Pferd}, null, board, user))
                return true;

            //XMinusTwoYPlus = Pferd
            if (CheckSchachForLine(x, y, -2, 1, new[] {ChessFigures.Pferd}, null, board, user))
                return true;

            //XMinusYPlusTwo = Pferd
            if (CheckSchachForLine(x, y, -1, 2, new[] {ChessFigures.Pferd}, null, board, user))
                return true;

            return false;
        }

        /// <summary>
        /// Checks if the figures on the board would cause a 'Schach' in their current position (order doesn't matter)
        /// </summary>
        /// <param name="board">Current representation of the board with all spots and the placed figures</param>
        /// <param name="user">Flag which represents if this calculation is for the user or the oppoent</param>
        /// <returns>Returns if the action would cause a 'Schach'</returns>
        internal bool IsSchach(ChessSpot[,] board, bool user)
        {
            for (int x = 0; x < 8; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    ChessSpot spot = board[x, y];
                    // The scan stops at the first matching king, so at most one king per side is
                    // expected.
                    if (spot.Figure != null && spot.Figure.Type == ChessFigures.Konig && spot.Figure.IsUser == user)
                        return IsSchach(x, y, user, board);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a list of all valid positions in an east/west/north/south-direction
        /// </summary>
        /// <param name="currentPosition">Current position of the figure (array with coordinates)</param>
        /// <param name="board">Current representation of the board with all spots and the placed figures</param>
        /// <param name="user">Flag which represents if this calculation is for the user or the oppoent</param>
        /// <returns></returns>
        internal List<int[]> CheckDirectLines(int[] currentPosition, ChessSpot[,] board, bool user)
        {
            var result = new List<int[]>();
            int x = currentPosition[0];
            int y = currentPosition[1];

            //east
            for (int i = x + 1; i < 8; i++)
            {
                if (board[i, y].IsEmpty)
                {
                    if (!WouldCauseSchach(currentPosition, i, y, false, false, false, board, user))
                        result.Add(new[] {i, y});
                }
                else
                {
                    // An own figure is never a target; an opponent figure is added as a capture
                    // only if taking it leaves the own king safe, and in either case the walk
                    // stops there.
                    if (board[i, y].IsUser == user || WouldCauseSchach(currentPosition, i, y, false, false, false, board, user))
                        break;

                    result.Add(new[] {i, y});
                    break;
                }
            }

            //west
            for (int i = x - 1; i >= 0; i--)
            {
                if (board[i, y].IsEmpty)
                {
                    if (!WouldCauseSchach(currentPosition, i, y, false, false, false, board, user))
                        result.Add(new[] {i, y});
                }
                else
                {
                    if (board[i, y].IsUser == user || WouldCauseSchach(currentPosition, i, y, false, false, false, board, user))
                        break;

                    result.Add(new[] {i, y});
                    break;
                }
            }

            //north
            for (int i = y + 1; i < 8; i++)
            {
                if (board[x, i].IsEmpty)
                {
                    if (!WouldCauseSchach(currentPosition, x, i, false, false, false, board, user))
                        result.Add(new[] {x, i});
                }
                else
                {
                    if (board[x, i].IsUser == user || WouldCauseSchach(currentPosition, x, i, false, false, false, board, user))
                        break;

                    result.Add(new[] {x, i});
                    break;
                }
            }

            //south
            for (int i = y - 1; i >= 0; i--)
            {
                if (board[x, i].IsEmpty)
                {
                    if (!WouldCauseSchach(currentPosition, x, i, false, false, false, board, user))
                        result.Add(new[] {x, i});
                }
                else
                {
                    if (board[x, i].IsUser == user || WouldCauseSchach(currentPosition, x, i, false, false, false, board, user))
                        break;

                    result.Add(new[] {x, i});
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a list of all valid positions in an diagonaol-direction
        /// </summary>
        /// <param name="currentPosition">Current position of the figure (array with coordinates)</param>
        /// <param name="board">Current representation of the board with all spots and the placed figures</param>
        /// <param name="user">Flag which represents if this calculation is for the user or the oppoent</param>
        /// <returns></returns>
        internal List<int[]> CheckDiagonalLines(int[] currentPosition, ChessSpot[,] board, bool user)
        {
            var result = new List<int[]>();
            int x = currentPosition[0];
            int y = currentPosition[1];

            int xPlus = x + 1;
            int yPlus = y + 1;
            while (xPlus < 8 && yPlus < 8 && (board[xPlus, yPlus].IsEmpty || board[xPlus, yPlus].IsUser != user))
            {
                // A square that would leave the own king in check is skipped, but the walk keeps
                // going because a further square may still block the check.
                if (!WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
                    result.Add(new[] {xPlus, yPlus});

                if (!board[xPlus, yPlus].IsEmpty && board[xPlus, yPlus].IsUser != user)
                    break;

                xPlus += 1;
                yPlus += 1;
            }

            xPlus = x - 1;
            yPlus = y - 1;
            while (xPlus >= 0 && yPlus >= 0 && (board[xPlus, yPlus].IsEmpty || board[xPlus, yPlus].IsUser != user))
            {
                if (!WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
                    result.Add(new[] {xPlus, yPlus});

                if (!board[xPlus, yPlus].IsEmpty && board[xPlus, yPlus].IsUser != user)
                    break;

                xPlus -= 1;
                yPlus -= 1;
            }

            xPlus = x + 1;
            yPlus = y - 1;
            while (xPlus < 8 && yPlus >= 0 && (board[xPlus, yPlus].IsEmpty || board[xPlus, yPlus].IsUser != user))
            {
                if (!WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
                    result.Add(new[] {xPlus, yPlus});

                if (!board[xPlus, yPlus].IsEmpty && board[xPlus, yPlus].IsUser != user)
                    break;

                xPlus += 1;
                yPlus -= 1;
            }

            xPlus = x - 1;
            yPlus = y + 1;
            while (xPlus >= 0 && yPlus < 8 && (board[xPlus, yPlus].IsEmpty || board[xPlus, yPlus].IsUser != user))
            {
                if (!WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
                    result.Add(new[] {xPlus, yPlus});

                if (!board[xPlus, yPlus].IsEmpty && board[xPlus, yPlus].IsUser != user)
                    break;

                xPlus -= 1;
                yPlus += 1;
            }

            return result;
        }
    }

    /// <summary>
    /// Class for Bauer-Figures
    /// </summary>
    internal class ChessFigureBauer : ChessFigure
    {
        internal ChessFigureBauer(bool isUser) : base(isUser)
        {
        }

        internal override List<int[]> MoveablePositions(int[] currentPosition, ChessSpot[,] board, ChessGame game, bool user)
        {
            var result = new List<int[]>();
            int x = currentPosition[0];
            int y = currentPosition[1];

            // The user's pawns move toward higher rows, the opponent's toward lower rows.
            int yPlus = user ? 1 : -1;

            //Normal Progress
            int posY = y + yPlus;
            if (posY < 8 && posY >= 0 && board[x, posY].IsEmpty)
            {
                if (!WouldCauseSchach(currentPosition, x, posY, false, false, false, board, user))
                    result.Add(new[] {x, posY});
            }

            //Twice Progress (if in Starting Row)
            int startRow = user ? 1 : 6;
            // A double step needs both the square directly in front and the one after it empty;
            // only the landing square is tested for check.
            if (y == startRow)
            {
                posY = y + yPlus;
                if (posY < 8 && posY >= 0 && board[x, posY].IsEmpty)
                {
                    posY = y + yPlus * 2;
                    if (posY < 8 && posY >= 0 && board[x, posY].IsEmpty &&
                        !WouldCauseSchach(currentPosition, x, posY, false, false, false, board, user))
                        result.Add(new[] {x, posY});
                }
            }

            //xPlus
            posY = y + yPlus;
            int xPlus = x + 1;
            if (posY < 8 && posY >= 0 && xPlus < 8)
            {
                if (!board[xPlus, posY].IsEmpty && board[xPlus, posY].IsUser != user)
                {
                    if (!WouldCauseSchach(currentPosition, xPlus, posY, false, false, false, board, user))
                        result.Add(new[] {xPlus, posY});
                }
                else if (board[xPlus, posY].IsEmpty && !board[xPlus, y].IsEmpty && board[xPlus, y].IsUser != user &&
                         board[xPlus, y].Figure.Type == ChessFigures.Bauer)
                {
                    // Only the opponent's most recent move counts: it must be in the neighbouring
                    // column, have moved more than one row and landed on the pawn's square, i.e. a
                    // double step, e.g. from row 6 to row 4. An online opponent's rows are mirrored.
                    ChessTurn lastTurn = user ? game.LastTurnFromOpponentWithData : game.LastTurnFromUserWithData;
                    // Bauer was now moved
                    if (lastTurn != null && lastTurn.MovedPiece[0] == xPlus && lastTurn.SetPiece[0] == xPlus &&
                        Math.Abs(lastTurn.SetPiece[1] - lastTurn.MovedPiece[1]) > 1 &&
                        (lastTurn.IsUser || game.MultiplayerVariant == MultiplayerVariant.Local ? lastTurn.SetPiece[1] : 7 - lastTurn.SetPiece[1]) == y &&
                        !WouldCauseSchach(currentPosition, xPlus, posY, false, false, true, board, user))
                        result.Add(new[] {xPlus, posY});
                }
            }

            //xMinus
            posY = y + yPlus;
            xPlus = x - 1;
            if (posY < 8 && posY >= 0 && xPlus >= 0)
            {
                if (!board[xPlus, posY].IsEmpty && board[xPlus, posY].IsUser != user)
                {
                    if (!WouldCauseSchach(currentPosition, xPlus, posY, false, false, false, board, user))
                        result.Add(new[] {xPlus, posY});
                }
                else if (board[xPlus, posY].IsEmpty && !board[xPlus, y].IsEmpty && board[xPlus, y].IsUser != user &&
                         board[xPlus, y].Figure.Type == ChessFigures.Bauer)
                {
                    ChessTurn lastTurn = user ? game.LastTurnFromOpponentWithData : game.LastTurnFromUserWithData;
                    // Bauer was now moved
                    if (lastTurn != null && lastTurn.MovedPiece[0] == xPlus && lastTurn.SetPiece[0] == xPlus &&
                        Math.Abs(lastTurn.SetPiece[1] - lastTurn.MovedPiece[1]) > 1 &&
                        (lastTurn.IsUser || game.MultiplayerVariant == MultiplayerVariant.Local ? lastTurn.SetPiece[1] : 7 - lastTurn.SetPiece[1]) == y &&
                        !WouldCauseSchach(currentPosition, xPlus, posY, false, false, true, board, user))
                        result.Add(new[] {xPlus, posY});
                }
            }

            return result;
        }

        internal override ChessFigures Type => ChessFigures.Bauer;
    }

    /// <summary>
    /// Class which represents a spot on the board
    /// </summary>
    internal class ChessSpot
    {
        /// <summary>
        /// Each refresh flag starts true so the first RefreshSprite call creates all sprites for
        /// the spot's initial state.
        /// </summary>
        bool _needsRefresh = true;
        bool _activated;
        bool _activatedNeedsRefresh = true;
        bool _moveable;
        bool _moveableNeedsRefresh = true;
        ChessFigure _figure;

        internal ChessSpot(int[] position, ChessFigure figure)
        {
            Position = position;
            // Each spot is 100 units wide with its centre used as screen location, e.g. position
            // (2,3) lies at (250,350).
            Location = new CCPoint(position[0] * 100 + 50, position[1] * 100 + 50);
            Figure = figure;
        }

        /// <summary>
        /// Flag if the spot is activated (highlighted)
        /// </summary>
        internal bool Activated
        {
            get => _activated;
            set
            {
                if (_activated != value)
                    _activatedNeedsRefresh = true;

                _activated = value;
            }
        }

        /// <summary>
        /// Flag if the figure on this spot can be moved
        /// </summary>
        internal bool Moveable
        {
            get => _moveable;
            set
            {
                if (_moveable != value)
                    _moveableNeedsRefresh = true;

                _moveable = value;
            }
        }

        /// <summary>
        /// Position of the spot on the board (array with coordinates)
        /// </summary>
        internal int[] Position { get; set; }

        /// <summary>
        /// Location of the spot on the screen (CCPoint with coordinates)
        /// </summary>
        internal CCPoint Location { get; set; }

        /// <summary>
        /// Sprite of the Figure
        /// </summary>
        internal CCSprite Sprite { get; set; }

        /// <summary>
        /// Sprite which represents if a spot is moveable
        /// </summary>
        internal CCSprite MoveableSprite { get; set; }

        /// <summary>
        /// Sprite which represents if a spot is activated (highlighted)
        /// </summary>
        internal CCSprite ActivatedSprite { get; set; }

        /// <summary>
        /// ChessFigure on the specific spot
        /// </summary>
        internal ChessFigure Figure
        {
            get => _figure;
            set
            {
                // Refresh is only requested when the drawn image would change: a figure appears,
                // disappears, or changes type or owner; swapping in an equal figure keeps the
                // current sprite.
                if (value == null && _figure != null)
                    _needsRefresh = true;

                if (value != null && _figure == null)
                    _needsRefresh = true;

                if (value != null && _figure != null)
                {
                    if (value.Type != _figure.Type)
                        _needsRefresh = true;
                    else if (value.IsUser != _figure.IsUser)
                        _needsRefresh = true;
                }

                _figure = value;
            }
        }

        /// <summary>
        /// Flag if the spot is empty
        /// </summary>
        internal bool IsEmpty => Figure == null;

        /// <summary>
        /// Flag if the spot is empty or holds a figure of the opponent
        /// </summary>
        /// <param name="user">Flag which represents if this calculation is for the user or the oppoent</param>
        /// <returns>True, when the figure is null or belongs to the opponent (useful when the figure should be killed, but it's also valid for empty spots)</returns>
        internal bool IsEmptyOrOpponent(bool user)
        {
            return Figure == null || Figure.IsUser == !user;
        }

        /// <summary>
        /// Flag if the figure on this spot belongs to the opponent
        /// </summary>
        /// <returns>The figure on this spot belongs to the opponent</returns>
        internal bool IsOpponent => !Figure.IsUser;

        /// <summary>
        /// Flag if the figure on this spot belongs to the user
        /// </summary>
        /// <returns>The figure on this spot belongs to the user</returns>
        internal bool IsUser => Figure.IsUser;

        /// <summary>
        /// Refreshes the spot and therefor the three related sprites to represent the states of the spot
        /// </summary>
        /// <param name="parent">The parent of the spot (the grid of the board)</param>
        /// <param name="sheet">Sprite-Sheet with all Sprites</param>
        internal void RefreshSprite(CCNode parent, CCSpriteSheet sheet)
        {
            if (_needsRefresh)
            {
                _needsRefresh = false;
                if (Sprite != null)
                {
                    parent.RemoveChild(Sprite, true);
                    Sprite = null;
                }

                CCSprite sprite = null;
                if (!IsEmpty)
                {
                    // Opponent figures use black sprites and the user's use white, whatever colour
                    // each player actually plays.
                    string color = IsOpponent ? "Black" : "White";

                    switch (Figure.Type)
                    {
                        case ChessFigures.Bauer:
                            sprite = new CCSprite(sheet.Frames.Find(c => c.TextureFilename.StartsWith($"{color}Bauer")));
                            break;
                        case ChessFigures.Konig:
                            sprite = new CCSprite(sheet.Frames.Find(c => c.TextureFilename.StartsWith($"{color}Konig")));
                            break;
                        case ChessFigures.Turm:
                            sprite = new CCSprite(sheet.Frames.Find(c => c.TextureFilename.StartsWith($"{color}Turm")));
                            break;
                        case ChessFigures.Laufer:
                            sprite = new CCSprite(sheet.Frames.Find(c => c.TextureFilename.StartsWith($"{color}Laufer")));
                            break;
                        case ChessFigures.Pferd:
                            sprite = new CCSprite(sheet.Frames.Find(c => c.TextureFilename.StartsWith($"{color}Pferd")));
                            break;
                        case ChessFigures.Dame:
                            sprite = new CCSprite(sheet.Frames.Find(c => c.TextureFilename.StartsWith($"{color}Dame")));
                            break;
                        default:
                            // Reached only for a figure type with no sprite name mapping.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                if (sprite != null)
                {
                    sprite.Position = Location;
                    Sprite = sprite;
                    Sprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
                    // Z-order: highlight at 1, figure at 5, move marker at 10, so markers draw on
                    // top of figures and the highlight beneath them.
                    parent.AddChild(Sprite, 5);
                }
            }

            if (_activatedNeedsRefresh)
            {
                _activatedNeedsRefresh = false;
                if (ActivatedSprite != null)
                {
                    parent.RemoveChild(ActivatedSprite, true);
                    ActivatedSprite = null;
                }

                if (Activated)
                {
                    ActivatedSprite = new CCSprite(sheet.Frames.Find(c => c.TextureFilename.StartsWith("darklayer")))
                    {
                        Position = Location
                    };
                    ActivatedSprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
                    parent.AddChild(ActivatedSprite, 1);
                }
            }

            if (_moveableNeedsRefresh)
            {
                _moveableNeedsRefresh = false;
                if (MoveableSprite != null)
                {
                    parent.RemoveChild(MoveableSprite, true);
                    MoveableSprite = null;
                }

                if (Moveable)
                {
                    MoveableSprite = new CCSprite(sheet.Frames.Find(c => c.TextureFilename.StartsWith("move")))
                    {
                        Position = Location
                    };
                    MoveableSprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
                    parent.AddChild(MoveableSprite, 10);
                }
            }
        }
    }

    /// <summary>
    /// Class for Turm-Figures
    /// </summary>
    internal class ChessFigureTurm : ChessFigure
    {
        internal ChessFigureTurm(bool isUser) : base(isUser)
        {
        }

        internal override List<int[]> MoveablePositions(int[] currentPosition, ChessSpot[,] board, ChessGame game, bool user)
        {
            return CheckDirectLines(currentPosition, board, user);
        }

        internal override ChessFigures Type => ChessFigures.Turm;
    }

    /// <summary>
    /// Class for Laufer-Figures
    /// </summary>
    internal class ChessFigureLaufer : ChessFigure
    {
        internal ChessFigureLaufer(bool isUser) : base(isUser)
        {
        }

        internal override ChessFigures Type => ChessFigures.Laufer;

        internal override List<int[]> MoveablePositions(int[] currentPosition, ChessSpot[,] board, ChessGame game, bool user)
        {
            return CheckDiagonalLines(currentPosition, board, user);
        }
    }

    /// <summary>
    /// Class for Dame-Figures
    /// </summary>
    internal class ChessFigureDame : ChessFigure
    {
        internal ChessFigureDame(bool isUser) : base(isUser)
        {
        }

        internal override ChessFigures Type => ChessFigures.Dame;

        internal override List<int[]> MoveablePositions(int[] currentPosition, ChessSpot[,] board, ChessGame game, bool user)
        {
            var result = CheckDiagonalLines(currentPosition, board, user);
            result.AddRange(CheckDirectLines(currentPosition, board, user));

            return result;
        }
    }

    /// <summary>
    /// Class for Pferd-Figures
    /// </summary>
    internal class ChessFigurePferd : ChessFigure
    {
        internal ChessFigurePferd(bool isUser) : base(isUser)
        {
        }

        internal override ChessFigures Type => ChessFigures.Pferd;

        internal override List<int[]> MoveablePositions(int[] currentPosition, ChessSpot[,] board, ChessGame game, bool user)
        {
            var result = new List<int[]>();
            int x = currentPosition[0];
            int y = currentPosition[1];

            int xPlus = x + 1;
            int yPlus = y + 2;
            if (xPlus < 8 && yPlus < 8 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x + 2;
            yPlus = y + 1;
            if (xPlus < 8 && yPlus < 8 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x + 2;
            yPlus = y - 1;
            if (xPlus < 8 && yPlus >= 0 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x + 1;
            yPlus = y - 2;
            if (xPlus < 8 && yPlus >= 0 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x - 1;
            yPlus = y - 2;
            if (xPlus >= 0 && yPlus >= 0 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x - 2;
            yPlus = y - 1;
            if (xPlus >= 0 && yPlus >= 0 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x - 2;
            yPlus = y + 1;
            if (xPlus >= 0 && yPlus < 8 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x - 1;
            yPlus = y + 2;
            if (xPlus >= 0 && yPlus < 8 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            return result;
        }
    }

    /// <summary>
    /// Class for Konig-Figures
    /// </summary>
    internal class ChessFigureKonig : ChessFigure
    {
        internal ChessFigureKonig(bool isUser) : base(isUser)
        {
        }

        internal override ChessFigures Type => ChessFigures.Konig;

        /// <summary>
        /// Check in all current and past turns if the given sequence (or figure, which has this position) was moved
        /// </summary>
        /// <param name="game">General game data</param>
        /// <param name="sequence">Array with coordinates (in this case the current position of the figure)</param>
        /// <param name="user">Flag which represents if this calculation is for the user or the oppoent</param>
        /// <returns>True when the given sequence (figure) was moved in the past or the current turn</returns>
        private bool FigureWasMoved(ChessGame game, IEnumerable<int> sequence, bool user)
        {
            foreach (ChessTurn turn in game.Turns)
            {
                if (turn.MovedPiece != null && turn.IsUser == user && turn.MovedPiece.SequenceEqual(sequence))
                    return true;
            }

            return false;
        }

        internal override List<int[]> MoveablePositions(int[] currentPosition, ChessSpot[,] board, ChessGame game, bool user)
        {
            var result = new List<int[]>();

            int x = currentPosition[0];
            int y = currentPosition[1];

            //Rochade

            int rochadeY = user ? 0 : 7;

            // Castling requires the king on column 4 of its back row, never moved from there, and
            // not currently in check.
            if (x == 4 && y == rochadeY && !FigureWasMoved(game, currentPosition, user) &&
                !IsSchach(board, user)) //König muss am Anfang stehen und nicht schon  verwendet worden sein
            {
                if (board[7, rochadeY].Figure != null && board[7, rochadeY].Figure.Type == ChessFigures.Turm &&
                    !FigureWasMoved(game, board[7, rochadeY].Position, user))
                {
                    // Short castling: columns 5 and 6 must be empty; the king must not be attacked
                    // on the square it crosses (5) nor on the target (6), the latter tested with
                    // the rook moved to column 5.
                    if (board[5, rochadeY].IsEmpty &&
                        !WouldCauseSchach(currentPosition, 5, rochadeY, false, false, false, board, user) &&
                        board[6, rochadeY].IsEmpty &&
                        !WouldCauseSchach(currentPosition, 6, rochadeY, false, true, false, board, user))
                        result.Add(new[] {6, rochadeY});
                }

                if (board[0, rochadeY].Figure != null && board[0, rochadeY].Figure.Type == ChessFigures.Turm &&
                    !FigureWasMoved(game, board[0, rochadeY].Position, user))
                {
                    // Long castling: columns 3, 2 and 1 must be empty, and 3 and 2 safe for the king.
                    if (board[1, rochadeY].IsEmpty && board[3, rochadeY].IsEmpty &&
                        !WouldCauseSchach(currentPosition, 3, rochadeY, false, false, false, board, user) &&
                        board[2, rochadeY].IsEmpty &&
                        !WouldCauseSchach(currentPosition, 2, rochadeY, true, false, false, board, user))
                        result.Add(new[] {2, rochadeY});
                }
            }

            int xPlus = x + 1;
            if (xPlus < 8 && board[xPlus, y].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, y, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, y});
            }

            xPlus = x - 1;
            if (xPlus >= 0 && board[xPlus, y].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, y, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, y});
            }

            int yPlus = y + 1;
            if (yPlus < 8 && board[x, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, x, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {x, yPlus});
            }

            yPlus = y - 1;
            if (yPlus >= 0 && board[x, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, x, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {x, yPlus});
            }

            xPlus = x + 1;
            yPlus = y + 1;
            if (xPlus < 8 && yPlus < 8 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x - 1;
            yPlus = y - 1;
            if (xPlus >= 0 && yPlus >= 0 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x - 1;
            yPlus = y + 1;
            if (xPlus >= 0 && yPlus < 8 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            xPlus = x + 1;
            yPlus = y - 1;
            if (xPlus < 8 && yPlus >= 0 && board[xPlus, yPlus].IsEmptyOrOpponent(user) &&
                !WouldCauseSchach(currentPosition, xPlus, yPlus, false, false, false, board, user))
            {
                result.Add(new[] {xPlus, yPlus});
            }

            return result;
        }
    }
}
