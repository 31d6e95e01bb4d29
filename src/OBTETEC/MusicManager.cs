using UnityEngine;

namespace OBTETEC
{
    // Plays one music track at a time through its own AudioSource; clips come from Resources
    // "Music/name".
    public class MusicManager : MonoBehaviour
    {
        AudioSource m_Source;
        bool m_HasMusic;
        Music m_Current;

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
                    m_Source.volume = GameData.GetMusicVolume();
                }
                return m_Source;
            }
        }

        // The track already playing carries on unless _Restart is set.
        public void Play(Music _Music, bool _Loop, bool _Restart)
        {
            if (m_HasMusic && m_Current == _Music && Source.isPlaying && !_Restart)
            {
                return;
            }
            m_HasMusic = true;
            m_Current = _Music;
            Source.Stop();
            Source.clip = Resources.Load<AudioClip>("Music/" + _Music);
            Source.loop = _Loop;
            Source.Play();
        }
    }
}
