/*
 * Hides the wandering moshling's mesh and shows a randomly picked glump in its place, playing a
 * looping taunt sequence that switches to idle once the clip first stops. ResetEffects destroys
 * the glump and shows the moshling's renderer again. It uses the glump and renderer fields that
 * ApplyEffects sets, so it must only run after ApplyEffects.
 */
using UnityEngine;
using DG.Tweening;

public class GlumpifyPotion : AbstractPotion {
    private string[] _availableGlumps = new string[] { "blackjack", "bloopy", "fabio", "mustachio", "ned", "piratepong", "podge", "rocko", "squiff" };
    private GameObject _glump;
    private GAF.Core.GAFBakedMovieClip _glumpMovieClip;
    private MeshRenderer _moshlingRenderer;

    protected override void ResetEffects(TweenCallback onComplete) {
        GameObject.Destroy(_glump);
        _moshlingRenderer.enabled = true;
        onComplete();
    }

    public override void ApplyEffects() {
        _glump = GlumpLoader.LoadGlump(_availableGlumps.RandomValue(), _wanderingMoshling.transform, 1.3f);
        _glumpMovieClip = _glump.GetComponent<GAF.Core.GAFBakedMovieClip>();
        _moshlingRenderer = _wanderingMoshling.GetComponentInChildren<MeshRenderer>();
        _glump.GetComponent<BoxCollider2D>().enabled = false;
        _moshlingRenderer.enabled = false;
        _glumpMovieClip.settings.targetFPS = 24;
        _glumpMovieClip.settings.pivotOffset = new Vector2(_glumpMovieClip.settings.pivotOffset.x, 20f);
        _glumpMovieClip.setSequence("taunt", true);

        // Copies the hidden renderer's local scale and position so the glump is drawn where the
        // moshling was.
        _glumpMovieClip.transform.localScale = _moshlingRenderer.transform.localScale;
        _glumpMovieClip.transform.localPosition = _moshlingRenderer.transform.localPosition;

        // SetGlumpIdle unsubscribes itself, so the switch to idle happens only on the first stop.
        _glumpMovieClip.on_stop_play += SetGlumpIdle;

        AudioClip potionAudio = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_treehouse", "Glumpify");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, potionAudio, 1f));
    }

    private void SetGlumpIdle(GAFInternal.Core.IGAFMovieClip clip) {
        _glumpMovieClip.on_stop_play -= SetGlumpIdle;
        _glumpMovieClip.setSequence("idle", true);
    }
}
