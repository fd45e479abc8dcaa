/*
 * Names the states the Fenletec game moves between, including turns and menu.
 */
using UnityEngine;

namespace Fenletec
{
    public enum GameState
    {
        WaitingForInput,
        RunningTurn,
        MovingTiles,
        Aiming,
        Menu
    }
}
