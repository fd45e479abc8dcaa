using UnityEngine;
using DG.Tweening;
using Deftly.Domain;

public class GMVObjectDetectionMainController : MonoBehaviour
{
    [SerializeField]
    RectTransform detectionFocusRectTransform;

    [SerializeField]
    RectTransform rectCanvasHolder;
}
