/*
 * Row background for a stacked set. SetFriendliesPattern swaps in the Friendlies sprite and resets
 * its tint to white.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoshlingCollectionStackedSetViewBG : MonoBehaviour
{
    [SerializeField] private Image _backgroundPattern;
    [SerializeField] private Sprite _friendliesPattern;

    public void SetFriendliesPattern()
    {
        _backgroundPattern.sprite = _friendliesPattern;
        _backgroundPattern.color = Color.white;
    }
}
