/*
 * Defines the four states a game can report, including Finished.
 */
namespace AllGamesLib.Enums
{
    public enum GameStatus { ReadyToPlay, WaitingForOtherPlayers, WaitingForPlayerToConnect, Finished}
}
