/*
 * Declares a MonoBehaviour component that has no members or behaviour of its own.
 */
using UnityEngine;
using DG.Tweening;

namespace Fenletec
{
    public class AimArrow : MonoBehaviour
    {
    }
}
