/*
 * Names the seasonal events halloween and twistmas.
 */
using UnityEngine;

[System.Serializable]
public enum season
{
    halloween,
    twistmas,
}
