/*
 * Pulses a 2D light with dialog audio: while a Seed-type dialog is playing, the target is that
 * source's output volume times mult, and otherwise it is 0.
 */
using UnityEngine;

using ZaltaTia;

namespace ZaltaTia.Seasons
{

public abstract class SeedLight : BaseMonoBehaviour
{
    public Light2D lightToChange = null;

    public float mult = 1;

    protected override void Update()
    {
        base.Update();

        DialogPlayer d = Manager.audio.dialog;

        float target = d.isPlayingDialogType(DialogPlayer.DialogType.Seed) ?
            Manager.audio.getOutputVolume(d.audioSource) * mult :
            0;

        // Each frame moves the value halfway to the target; for example, going from 0 toward 0.8
        // gives 0.4, then 0.6, then 0.7.
        lightToChange.seasonsBrightnessMul = new SeasonFloats(Mathf.Lerp(lightToChange.seasonsBrightnessMul.target, target, 0.5f));
    }
}

} // namespace ZaltaTia.Seasons
