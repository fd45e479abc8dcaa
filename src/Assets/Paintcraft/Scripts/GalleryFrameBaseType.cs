/// <summary>
/// The shapes of frame the gallery hangs art in; a frame of GalleryFrameDataModel is one of them in its own colour.
/// </summary>
public enum GalleryFrameBaseType
{
    CLASSIC,
    ORNATE,
    MODERN,
    WINNER
}
