/*
 * Each cell gets its own random sprite from cellSprites, so repeats are possible; cellSprites must
 * not be empty.
 */
using UnityEngine;

namespace Fenletec
{
    public class Grid : MonoBehaviour
    {
        public SpriteRenderer[] cells;
        public Sprite[] cellSprites;

        public void RandomiseGrid()
        {
            foreach (SpriteRenderer cell in cells) {
                // Integer Random.Range excludes its upper bound, so every index is valid.
                cell.sprite = cellSprites[Random.Range(0, cellSprites.Length)];
            }
        }
    }
}
