/*
 * Sets up the space game mode by loading the space UI views and instantiating the space and
 * spaceship prefabs. It also puts the item factory back to plain values and additively loads the
 * spacemap scene, then resolves the new objects through the State. Both Create overloads run these
 * steps in the same order. The JSON overload then looks up the spaceship, space objects and
 * scenarios in the State and fills each from its saved component node. Result exposes the
 * instantiated space.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MELLAFEN
{
    [RegisterInState]
    public class SpaceBuilder : MonoBehaviour
    {
        [SerializeField]
        private SpaceGameMode _spacePrefab;
        [SerializeField]
        private Spaceship _spaceshipPrefab;
        [InjectState]
        private readonly State _state;
        private SpaceGameMode _space;

        public SpaceGameMode Result => _space;

        public void Create()
        {
            Preparations();
            ResolveDependencies();
        }

        public void Create(JSONNode jsonNode)
        {
            Preparations();
            ResolveDependencies();
            LoadFromJSON(jsonNode);
        }

        private void Preparations()
        {
            SingletonMonoBehaviour<UI>.Instance.LoadViews(GameLoopGroup.Space);
            _space = Instantiate(_spacePrefab);
            // A stack bonus of 0 and durability multipliers of 1 leave consumables unstacked and
            // durability unscaled.
            SingletonMonoBehaviour<ItemFactory>.Instance.SetConsumablesStackBonus(0);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetWeaponDurabilityMult(1);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetArmorDurabilityMult(1);
            
            // Additive, so the current scene stays loaded alongside the map.
            SceneManager.LoadScene("spacemap", LoadSceneMode.Additive);
            CreateSpaceship();
        }

        private void ResolveDependencies()
        {
            _state.Resolve(new SpaceObjects());
            _state.Resolve(new Scenarios());
            // Result is the space instantiated in Preparations, so Preparations must run first.
            _state.Resolve(Result);
            SingletonMonoBehaviour<UI>.Instance.ResolveDependencies();
        }

        private void LoadFromJSON(JSONNode jsonNode)
        {
            // Each component entry names a type, looked up in the assembly holding DungeonBuilder,
            // and carries its saved content. Dictionary.Add throws on a repeated type and on a
            // null key from an unknown name.
            var nodes = jsonNode["Components"].AsArray;
            var typesToNodes = new Dictionary<Type, JSONNode>();
            foreach (var node in nodes.Children)
            {
                var type = typeof(DungeonBuilder).Assembly.GetType(node["Type"]);
                typesToNodes.Add(type, node["Content"]);
            }

            void InitClassFromJson<T>() where T : class
            {
                // A missing object or missing node is only logged and skipped, so the remaining
                // types still load.
                var target = _state.Get<T>();
                if (target != null)
                {
                    if (!typesToNodes.TryGetValue(typeof(T), out var typeNode))
                    {
                        Debug.LogError($"Failed init {typeof(T)}, no node in json.");
                        return;
                    }

                    MELLAFEN.LoadFromJSON.LoadJSON(target, typeNode);
                }
                else
                {
                    Debug.LogError($"Failed load {typeof(T)} from json, no in state.");
                }
            }

            InitClassFromJson<Spaceship>();
            InitClassFromJson<SpaceObjects>();
            InitClassFromJson<Scenarios>();
        }

        private void CreateSpaceship()
        {
            var spaceship = Instantiate(_spaceshipPrefab).GetComponent<Spaceship>();
            _state.Resolve(spaceship);
        }
    }
}
