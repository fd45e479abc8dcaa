/*
 * Holds an ingredient type and id for a draggable UI item and shows its sprite. Setup must run
 * before these values are read.
 */
using UnityEngine;
using UnityEngine.UI;

public class DraggableIngredient : MonoBehaviour
{
    [SerializeField]
    private Image                   _image;

    public IngredientType ingredientType {get; private set;}
    public int id {get; private set;}

    public void Setup(IngredientType ingredientType, int id, Sprite ingredientSprite)
    {
        this.ingredientType = ingredientType;
        this.id = id;
        _image.sprite = ingredientSprite;
    }
}
