/*
 * Row of life icons for survival mode, cloned from a hidden template image and switched between
 * active and inactive sprites as lives change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EggMatchSurvivalLivesView : MonoBehaviour
{
    [SerializeField] private Image _lifePrefab;
    [SerializeField] private Sprite _activeLifeSprite;
    [SerializeField] private Sprite _inactiveLifeSprite;

    private List<Image> _lifeImages;

    private void Awake()
    {
        _lifePrefab.gameObject.SetActive(false);
    }

    public void Init(int totalLives)
    {
        _lifeImages = new List<Image>();
        
        // Clones sit beside the template under its parent; a second call leaves the earlier clones
        // in place.
        for (int i = 0; i < totalLives; i++)
        {
            var spawnedLife = Instantiate(_lifePrefab, _lifePrefab.transform.parent);
            spawnedLife.gameObject.SetActive(true);
            _lifeImages.Add(spawnedLife);
        }
    }

    public void UpdateLifeCount(int currentLives)
    {
        for (int i = 0; i < _lifeImages.Count; i++)
        {
            // The first currentLives icons are active: with 3 icons and 1 life left, index 0 is
            // active and indices 1 and 2 are inactive. Zero or fewer lives makes every icon
            // inactive.
            _lifeImages[i].sprite = i <= currentLives - 1 ? _activeLifeSprite : _inactiveLifeSprite;
        }
    }
}
