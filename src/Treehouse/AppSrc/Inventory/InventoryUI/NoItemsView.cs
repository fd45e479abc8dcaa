/*
 * Placeholder panel for an empty inventory tab, made of a localized label and an optional button
 * that loads another play area. Setup chooses the button image, the target scene and the label key
 * from the inventory type. ToggleShown shows or hides the whole panel. The button listener is
 * wired once in Awake and reads _sceneToLoad only when pressed, so the latest Setup decides the
 * target.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NoItemsView : MonoBehaviour
{
    [SerializeField]
    private LocaleText _noItemsLabel;

    [SerializeField]
    private Button _visitExternalButton;

    [SerializeField]
    private Image _externalImage;

    [SerializeField]
    private Sprite _shopSprite;

    [SerializeField]
    private Sprite _potionsSprite;

    private string _sceneToLoad;

    private void Awake()
    {
        _visitExternalButton.onClick.AddListener(OnVisitExternalPressed);
    }

    public void Setup(InventoryType inventoryType)
    {
        var shouldDisplayExternalVisitButton = true;

        // MOSHLINGS hides the button and leaves _sceneToLoad unchanged; POTIONS, FOOD and every
        // other type each get an image and a scene.
        switch (inventoryType)
        {
            case InventoryType.MOSHLINGS:
                {
                    shouldDisplayExternalVisitButton = false;
                    break;
                }
            case InventoryType.POTIONS:
                {
                    _externalImage.sprite = _potionsSprite;
                    _sceneToLoad = "PotionCommotion";
                    break;
                }
            case InventoryType.FOOD:
                {
                    _externalImage.sprite = _shopSprite;
                    _sceneToLoad = "ShopGrossery";
                    break;
                }
            default:
                {
                    _externalImage.sprite = _shopSprite;
                    _sceneToLoad = "ShopDIY";
                    break;
                }
        }

        // The key is built from the lowercased type name; for example, FOOD gives
        // ui_inventory_no_food.
        _noItemsLabel.SetKey(string.Format("ui_inventory_no_{0}", inventoryType.ToString().ToLower()));

        _visitExternalButton.gameObject.SetActive(shouldDisplayExternalVisitButton);
        // With the button shown, the label ends at 0.88 of the width to leave room for it; without
        // the button, it spans the full width.
        _noItemsLabel.rectTransform.anchorMax = new Vector2(shouldDisplayExternalVisitButton ? 0.88f : 1f, _noItemsLabel.rectTransform.anchorMax.y);
    }

    public void OverrideNoItemsText(string key)
    {
        _noItemsLabel.SetKey(key);
    }

    public void ToggleShown(bool hasNoItems)
    {
        gameObject.SetActive(hasNoItems);
    }

    private void OnVisitExternalPressed()
    {
        var activeSceneName = SceneManager.GetActiveScene().name;
        // The load arguments are null and the active scene's name.
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(_sceneToLoad, new object[] { null, activeSceneName }));
    }
}
