/*
 * Holds Inspector references to a sucker object, an egg holder and an animator, with no behaviour
 * of its own.
 */
using UnityEngine;

public class SuckerAnimation : MonoBehaviour
{
    public GameObject sucker;
    public Transform eggHolder;
    public Animator animator;
}
