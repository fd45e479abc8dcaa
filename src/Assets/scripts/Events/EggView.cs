using UnityEngine;

/// <summary>
/// A moshling egg in the scene (the EggModel's prefab in shared_eggcontroller): its body sprite takes one of the
/// EggInventory.EGG_COLOURS colours; the outline shows it can be picked.
/// </summary>
public class EggView : MonoBehaviour
{
    [SerializeField]
    private GameObject _body;
    [SerializeField]
    private SpriteRenderer _bodyRenderer;
    [SerializeField]
    private Sprite[] _colourSprites;
    [SerializeField]
    private GameObject _outline;

    public GameObject Body
    {
        get { return _body; }
    }

    public void SetColor(int colorIndex)
    {
        _bodyRenderer.sprite = _colourSprites[colorIndex];
    }

    public void SetLayer(string layerName)
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerName = layerName;
        }
    }

    public void HideEggOutline()
    {
        _outline.SetActive(false);
    }
}
