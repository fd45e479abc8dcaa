/*
 * Sets up a glump for the mini-game: a layer override, the idle animation and sometimes a held
 * food sprite. RemoveFood deletes that sprite if one was created.
 */
using UnityEngine;

public class FlickNMixGlumpView : GlumpView
{
	public string glumpName;
    private SpriteRenderer _foodRenderer;

	public void Setup(ItemModel[] possibleIngredients, string name)
	{
        glumpName = name;
		_movieClip.settings.spriteLayerValue = 5;
		_movieClip.settings.spriteLayerName = "Default";
		ChangeAnimation(GlumpAnimation.IDLE);

        // Random.Range with ints excludes the upper bound, so this yields 0 to 4 and the food
        // appears on one setup in five.
        if (Random.Range(0, 5) == 4)
        {
            _foodRenderer = new GameObject().AddComponent<SpriteRenderer>();
            // The ingredient is picked uniformly from possibleIngredients; the upper bound is
            // again exclusive, so every index is valid.
            _foodRenderer.sprite = ItemLoader.GetSprite(possibleIngredients[Random.Range(0, possibleIngredients.Length)].GetSpriteFilePath());
            _foodRenderer.transform.SetParent(transform, false);
            _foodRenderer.sortingOrder = 7;
            _foodRenderer.transform.localScale = Vector3.one * 100f;
            _foodRenderer.transform.SetLocalY(-65);
        }
    }

    public void RemoveFood()
    {
        // The null check and the reset to null mean repeated calls, or calls on a glump with no
        // food, do nothing.
        if(_foodRenderer != null)
        {
            _foodRenderer.enabled = false;
            Destroy(_foodRenderer.gameObject);
            _foodRenderer = null;
        }
    }
}
