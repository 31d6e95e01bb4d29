/*
 * Shorthand play calls on SFXManager for common effects.
 */
using System;

public static class SFXManagerExtension
{
    public static void PlayClick(this SFXManager _Sfx)
    {
        _Sfx.Play(SFX.click);
    }

    // _Star is the star number, 1 to 3.
    public static void PlayStar(this SFXManager _Sfx, int _Star)
    {
        // Builds the name from the number: star 2 gives "star2". A number outside 1 to 3 makes
        // Enum.Parse throw.
        _Sfx.Play((SFX)Enum.Parse(typeof(SFX), "star" + _Star));
    }

    public static void PlayShootPowerup(this SFXManager _Sfx)
    {
        _Sfx.Play(SFX.shootPowerup);
    }

    public static void PlayPlacePowerup(this SFXManager _Sfx)
    {
        _Sfx.Play(SFX.placePowerup);
    }

    public static void PlayToyCollect(this SFXManager _Sfx)
    {
        _Sfx.Play(SFX.toyCollect);
    }
}
