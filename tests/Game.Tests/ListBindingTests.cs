using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ListBindingTests : GameTestBase
    {
        [Fact]
        public void ViewsFollowTheCollectionAndTheirButtonsReportTheirItem()
        {
            var parent = new GameObject("List").transform;
            Engine.BeginPrefab();
            var prefab = new GameObject("Row").AddComponent<Text>();
            new GameObject("Button").AddComponent<Button>().transform.SetParent(prefab.transform, false);
            Engine.EndPrefab();
            string clicked = null;
            var binding = new ListBinding<string, Text>(parent, prefab, (item, view, index) => view.text = item + index,
                (item, view, collection) => clicked = item);

            binding.Collection.Add("a");
            binding.Collection.Add("b");
            Assert.Equal(2, parent.childCount);
            Assert.Equal("b1", binding.GetView("b").text);

            ExecuteEvents.Click(binding.GetView("b").GetComponentInChildren<Button>().gameObject);
            Assert.Equal("b", clicked);

            binding.Collection.Remove("a");
            Engine.Frame();
            Assert.Equal(1, parent.childCount);
            binding.Collection.Clear();
            Engine.Frame();
            Assert.Equal(0, parent.childCount);
        }
    }
}
