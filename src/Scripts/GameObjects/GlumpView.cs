using GAF.Core;
using UnityEngine;

// A glump loaded by GlumpLoader: plays its animations on the baked movie clip of its object, as MoshlingView does.
public class GlumpView : MonoBehaviour
{
    protected GAFBakedMovieClip _movieClip;

    private void Awake()
    {
        _movieClip = GetComponent<GAFBakedMovieClip>();
    }

    public void ChangeAnimation(GlumpAnimation animation)
    {
        _movieClip.setSequence(animation.ToString().ToLower(), true);
    }
}
