using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace MELLAFEN.Tests
{
    public class ShipTests
    {
        private readonly ITestOutputHelper _output;

        public ShipTests(ITestOutputHelper output)
        {
            _output = output;
        }

        [Fact]
        public void Explore()
        {
            StartInShip();
            _output.WriteLine(Game.Run("click _button", "frames 3", "click _upgradeButton", "frames 3", "screen"));
            var tree = UI.Get<MagnumModuleTechTreeWindow>();
            HostInput.Click(tree.transform.Find("_techPanels/0/_button").gameObject);
            _output.WriteLine(Game.Run("frames 3", "screen", "click _yesButton", "frames 3", "click _closeButton", "frames 2", "screen"));
            var sb = new StringBuilder();
            Dump(UI.Get<MagnumModuleTechTreeWindow>().transform, 0, sb);
            _output.WriteLine(sb.ToString());
        }

        private static void Dump(Transform t, int depth, StringBuilder sb)
        {
            sb.AppendLine(new string(' ', depth * 2) + t.name + (t.gameObject.activeSelf ? "" : " (off)") + " : " + string.Join(",", t.GetComponents<Component>().Select(c => c.GetType().Name)));
            for (int i = 0; i < t.childCount; i++) Dump(t.GetChild(i), depth + 1, sb);
        }

        private static void StartInShip()
        {
            Game.Boot();
            Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2", "click _newSlotButton", "frames 2",
                "click _startBtn", "frames 900", "click _shipButton", "frames 5", "click _okButton", "click _okButton", "frames 2");
        }
    }
}
