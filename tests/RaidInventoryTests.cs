using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace MELLAFEN.Tests
{
    public class RaidInventoryTests
    {
        private readonly ITestOutputHelper _out;

        public RaidInventoryTests(ITestOutputHelper output)
        {
            _out = output;
        }

        [Fact]
        public void Explore()
        {
            string errors = RaidStartTests.StartStationVisit();
            Creatures creatures = Dungeon.Get<Creatures>();
            errors += RaidStartTests.CaptureErrors(() =>
            {
                Game.Run("key BackQuote", "frames 2", "type kill_all", "key Return", "key BackQuote", "frames 60");
                _out.WriteLine("monsters alive " + creatures.Monsters.Count(m => m.CreatureData.Health.Alive));
                CellPosition ration = Dungeon.Get<ItemsOnFloor>().Values.First(i => i.Storage.Items.Any(x => x.Id == "ration_pack")).pos;
                WalkTo(ration);
                _out.WriteLine("at " + creatures.Player.CreatureData.Position + " ration " + ration);
                _out.WriteLine(Game.Run("key G", "frames 3", "screen"));
                ItemSlot slot = Slot("ration_pack");
                _out.WriteLine("slot " + (slot == null ? "none" : slot.gameObject.name + " " + slot.transform.parent?.name));
                HostInput.PointerEnter(slot.gameObject);
                Game.Run("key Mouse0", "key LeftControl", "frames 3");
                HostInput.PointerExit(slot.gameObject);
                var inv = creatures.Player.CreatureData.Inventory;
                foreach (var st in inv.Storages) _out.WriteLine("storage " + st.Source + " " + st.Width + "x" + st.Height + ": " + string.Join(",", st.Items.Select(x => x.Id + "x" + x.StackCount)));
                _out.WriteLine(Game.Screen());
            });
            File.WriteAllText("/tmp/j13/screen.txt", Game.Screen() + "\n----\n" + errors);
        }

        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;

        /// <summary>Clicks the map at the cell, a turn's walk at a time, until the player stands there.</summary>
        private static void WalkTo(CellPosition cell)
        {
            MapRenderer renderer = Dungeon.Get<MapRenderer>();
            Creatures creatures = Dungeon.Get<Creatures>();
            for (int i = 0; i < 10 && !creatures.Player.CreatureData.Position.Equals(cell); i++)
            {
                Input.mousePosition = renderer.WorldToScreenPos(renderer.ConvertPosToWorld(cell));
                Game.Run("key Mouse0", "frames 60");
            }
        }

        /// <summary>The showing item slot that holds an item of the id.</summary>
        private static ItemSlot Slot(string itemId)
        {
            return UnityEngine.Object.FindObjectsOfType<ItemSlot>().FirstOrDefault(s => s.isActiveAndEnabled && s.Item != null && s.Item.Id == itemId);
        }
    }
}
