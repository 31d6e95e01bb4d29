/*
 * Shortcut extension methods that pick the Music track and the two flags MusicManager.Play takes:
 * world and game music pass true then false, while the level-end results pass false then true.
 */
using OBTETEC;

public static class MusicManagerExtension
{
    public static void PlayWorldMusic(this MusicManager _Music)
    {
        _Music.Play(Music.world, true, false);
    }

    public static void PlayGameMusic(this MusicManager _Music)
    {
        _Music.Play(Music.game, true, false);
    }

    public static void PlayLevelFailed(this MusicManager _Music)
    {
        _Music.Play(Music.levelFailed, false, true);
    }

    // _Perfect: the level already had three stars.
    public static void PlayLevelWon(this MusicManager _Music, bool _Perfect)
    {
        _Music.Play(_Perfect ? Music.levelWonPerfect : Music.levelWon, false, true);
    }
}
