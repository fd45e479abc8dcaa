/*
 * Serializable wrapper that keeps its own copy of a colour list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ColorList
{
    public List<Color> colors;

    public ColorList(List<Color> colors)
    {
        this.colors = new List<Color>(colors);
    }
}
