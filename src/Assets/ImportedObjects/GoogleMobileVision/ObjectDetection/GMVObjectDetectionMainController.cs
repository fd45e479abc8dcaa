/*
 * Unity component holding two RectTransform references assigned in the inspector, with no
 * behaviour of its own.
 */
using UnityEngine;
using DG.Tweening;

public class GMVObjectDetectionMainController : MonoBehaviour
{
    [SerializeField]
    RectTransform detectionFocusRectTransform;

    [SerializeField]
    RectTransform rectCanvasHolder;
}
