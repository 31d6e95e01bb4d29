// Prefab assets that the code instantiates and then looks into, built with the components it looks for.
using System;
using System.Linq;
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static class Prefabs
    {
        // Serves Resources.Load of a prefab by its Resources path (Engine.PrefabProvider).
        public static GameObject Provide(string path)
        {
            switch (path)
            {
                case "Shop/Tiles/RegularTile": return Make("RegularTile", typeof(ShopRegularTile));
                case "Shop/Tiles/FeaturedTile": return Make("FeaturedTile", typeof(ShopFeaturedTile));
                case "Shop/Tiles/VideoAdTile": return Make("VideoAdTile", typeof(ShopVideoAdTile));
                case "StarChestCards/StarChest Card": return Card(typeof(StarChestCard));
                case "StarChestCards/StarChest Card Charm": return Card(typeof(StarChestCardCharm));
                case "StarChestCards/StarChest Card Skin": return Card(typeof(StarChestCard));
                case "Prefabs/FriendAvatar": return Make("FriendAvatar", typeof(FriendAvatar));
            }
            return null;
        }

        // Prefabs referenced by the scene's components.
        public static GameObject Get(string name)
        {
            switch (name)
            {
                case "MapLevel":
                    return Make(name, typeof(MapLevel), p => Child(p, "Paw", typeof(Image), typeof(Button)));
                case "Objective":
                    return Make(name, typeof(RectTransform), p =>
                    {
                        Child(p, "Icon", typeof(Image));
                        Child(p, "Count", typeof(Text));
                        Child(p, "Completed", typeof(Image));
                        Child(p, "Failed", typeof(Image));
                    });
                case "Star":
                    return Make(name, typeof(Image), p => Child(p, "Trail", typeof(TrailRenderer)).SetActive(false));
                case "JourneyFriend":
                    return Make(name, typeof(Image), p => Child(p, "picture", typeof(Image)));
                case "JourneyWorld":
                    return Make(name, typeof(JourneyWorld), p => Child(p, "worldImage", typeof(Image), typeof(Button)));
                case "PreviewCat":
                    return Make(name, typeof(Customization), p =>
                    {
                        Child(p, "Cat", typeof(Animator), typeof(CatAnimController), typeof(SkinnedMeshRenderer));
                        Child(p, "Light", typeof(Light));
                    });
                case "Offer":
                    return Make(name, typeof(OfferPrefabController));
                case "QuestItem":
                    return Make(name, typeof(QuestMenuItem));
                case "Mailbox":
                    return Make(name, typeof(Image), typeof(MailBoxItem));
                case "LifeRequest":
                    return Make(name, new[] { typeof(Image), typeof(Button), typeof(LifeRequestView) }, p => Child(p, "FriendText", typeof(Text)).GetComponent<Text>().text = "{0} {1}");
                case "InvitableFriend":
                    GameObject friend = Make(name, typeof(Image), typeof(FacebookFriendPrefab));
                    friend.AddComponent<Button>().onClick.AddPersistentListener(friend.GetComponent<FacebookFriendPrefab>().OnClicked);
                    return friend;
                case "TopObjective":
                    return Make(name, typeof(Image), typeof(TopObjectivePrefabController), p =>
                    {
                        Child(p, "Complete Mark", typeof(Image));
                        Child(p, "Completed");
                        Child(p, "Failed");
                    });
            }
            throw new ArgumentException(name);
        }

        static GameObject Card(Type t)
        {
            return Make("Card", t, p => Child(Child(Child(p, "FX").transform, "Sparkle", typeof(SpriteRenderer)).transform, "Background", typeof(SpriteRenderer)));
        }

        static GameObject Make(string name, Type t, Action<Transform> children = null)
        {
            return Make(name, new[] { t }, children);
        }

        static GameObject Make(string name, Type a, Type b, Action<Transform> children = null)
        {
            return Make(name, new[] { a, b }, children);
        }

        static GameObject Make(string name, Type[] types, Action<Transform> children)
        {
            Engine.BeginPrefab();
            try
            {
                GameObject go = Scene.Go(name, null, new[] { typeof(RectTransform) }.Concat(types).ToArray());
                children?.Invoke(go.transform);
                foreach (Component c in go.GetComponentsInChildren<Component>(true))
                {
                    SceneFiller.Fill(c, 0);
                }
                return go;
            }
            finally
            {
                Engine.EndPrefab();
            }
        }

        static GameObject Child(Transform parent, string name, params Type[] types)
        {
            return Scene.Go(name, parent, types);
        }
    }
}
