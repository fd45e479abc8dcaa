/*
 * Per-level settings asset, one per level in IceCreamGameController. It enables spawners whose id
 * is below each available count, ends the level at targetScore or after levelTime seconds, and
 * spawns customers every customerSpawnTime update calls.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "IceCreamDifficultyConfig", menuName = "MiniGames/IceCream/DifficultyConfig", order = 1)]
public class IceCreamDifficultyConfig : ScriptableObject
{
    public int levelID;
    public int toppingsAvailable = 0;
    public int saucesAvailable = 0;
    public int targetScore = 5;
    public int maxCustomers = 2;
    public int levelTime = 30;
    public int customerSpawnTime = 180;
    public int customerWaitTime = 10;
    public int scorePerIceCream = 1;
    public int iceCreamsAvailable = 1;
    public int roxForComplete = 15;
    public float chanceOfSauce = 0.25f;
    public float chanceOfTopping = 0.25f;
}
