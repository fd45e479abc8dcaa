/*
 * Renders the snapshot camera into a temporary render texture with 180 pixels per grid cell, makes
 * it the active render texture and calls back. Tiles then copy their own block out of it with
 * SplitTextureToTile. Dispose restores the previous active texture, releases the temporary one and
 * destroys this object, so each instance serves one puzzle setup.
 */
using System.Collections;
using UnityEngine;

public class TexturesTilesRenderer : MonoBehaviour
{
    private const int TILE_TEXTURE_SIZE = 180;

    [SerializeField] private Camera _snapshotCamera = null;
    private RenderTexture _cameraTexture;
    private RenderTexture _saveActive;
    private System.Action _onRenderFinished;
    private int _width;
    private int _height;

    public void RenderObjectToTexture(System.Action onRenderFinished, int width, int height)
    {
        _onRenderFinished = onRenderFinished;
        _width = width;
        _height = height;

        gameObject.SetActive(true);
        StartCoroutine(WaitForRender());
    }

    private IEnumerator WaitForRender()
    {
        // The camera renders after one frame end, and the callback runs after the next one.
        yield return new WaitForEndOfFrame();
        RenderCameraToTexture();

        yield return new WaitForEndOfFrame();
        _saveActive = RenderTexture.active;
        RenderTexture.active = _cameraTexture;
        _onRenderFinished();
    }

    private void RenderCameraToTexture()
    {
        _cameraTexture = RenderTexture.GetTemporary(TILE_TEXTURE_SIZE * _width, TILE_TEXTURE_SIZE * _height, 24, RenderTextureFormat.Default);
        _snapshotCamera.targetTexture = _cameraTexture;
        _snapshotCamera.Render();
    }

    public void SplitTextureToTile(Tile tile)
    {
        Texture2D snap = new Texture2D(TILE_TEXTURE_SIZE, TILE_TEXTURE_SIZE);
        // ReadPixels reads from RenderTexture.active, so this works only between the callback and
        // Dispose. Grid (2, 1) reads the block starting at pixel (360, 180).
        snap.ReadPixels(new Rect(tile.GridPosition.x * TILE_TEXTURE_SIZE,
                                 tile.GridPosition.y * TILE_TEXTURE_SIZE,
                                 snap.width, snap.height), 0, 0);

        snap.Apply();
        tile.SetTexture(snap);
    }

    public void Dispose()
    {
        RenderTexture.active = _saveActive;
        RenderTexture.ReleaseTemporary(_cameraTexture);
        Destroy(gameObject);
    }
}
