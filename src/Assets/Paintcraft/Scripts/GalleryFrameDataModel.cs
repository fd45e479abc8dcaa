/*
 * Asset listing frames by index, where each entry pairs a base frame type with the color used to
 * tint it.
 */
using System;
using UnityEngine;

[Serializable]
public class GalleryFrameData{
	public GalleryFrameBaseType galleryFrameBaseType;
	public Color color;
}

[CreateAssetMenu(fileName = "GalleryFrameDataModel", menuName = "GalleryFrameDataModel", order = 1)]
public class GalleryFrameDataModel : ScriptableObject
{ 
    public GalleryFrameData[] frameDatas;
}
