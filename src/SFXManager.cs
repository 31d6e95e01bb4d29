/*
 * The AudioSource is made on first use, by Volume or by Play, and starts at the saved sound
 * volume. Play then caches each clip under its enum name, so later plays skip the load.
 */
using System.Collections.Generic;
using UnityEngine;

// Plays sound effects through one AudioSource; clips are loaded once from Resources "SFX/name".
public class SFXManager : MonoBehaviour
{
    AudioSource m_Source;
    Dictionary<SFX, AudioClip> m_Clips = new Dictionary<SFX, AudioClip>();

    public float Volume
    {
        get { return Source.volume; }
        set { Source.volume = value; }
    }

    AudioSource Source
    {
        get
        {
            if (m_Source == null)
            {
                m_Source = gameObject.AddComponent<AudioSource>();
                m_Source.volume = GameData.GetSoundVolume();
            }
            return m_Source;
        }
    }

    public void Play(SFX _Sfx)
    {
        AudioClip clip;
        if (!m_Clips.TryGetValue(_Sfx, out clip))
        {
            // A clip that fails to load is cached as null too, so it is not looked up again.
            clip = m_Clips[_Sfx] = Resources.Load<AudioClip>("SFX/" + _Sfx);
        }
        Source.PlayOneShot(clip);
    }
}
