// How well a flick landed; its lower-case name picks the feedback text (ui_flick_n_mix_flick_<name>) and its colour.
public enum FlickTextResponse
{
    BAD,
    OK,
    PERFECT
}
