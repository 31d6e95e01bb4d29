/*
 * Loads charm sprites on demand from Resources under "CharmSprites/". Each sprite is keyed by the
 * charm name, with a "Board" suffix for the variant without a frame, and is kept until EmptyCache
 * unloads the textures and destroys the sprites.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC.Charms
{
    public class CharmSpritesCache
    {
        const string _resourcePath = "CharmSprites/";

        Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();

        public Sprite GetSpriteFor(Charm charm, bool withFrame = true)
        {
            string key = charm.GetName() + (withFrame ? string.Empty : "Board");
            Sprite ret;

            if (_cache.TryGetValue(key, out ret))
            {
                return ret;
            }
            else
            {
                ret = Resources.Load<Sprite>(_resourcePath + key);
                // A null result from a missing resource is cached as well, so that lookup is not
                // retried.
                _cache.Add(key, ret);

                return ret;
            }
        }

        public void EmptyCache()
        {
            foreach (var spr in _cache)
            {
                Resources.UnloadAsset(spr.Value.texture);
                Object.Destroy(spr.Value);
            }
            _cache.Clear();
        }
    }
}
