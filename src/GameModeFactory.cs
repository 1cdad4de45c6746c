/*
 * Creates the game modes. The main menu is instantiated from a serialized prefab, while space and
 * dungeon modes are built by builders taken from the injected State, returning each builder's
 * Result after Create. Removes itself from the State when destroyed.
 */
using DG.Tweening;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
	/// <summary>
	/// Завод игровых режимов
	/// </summary>
	[RegisterInState]
	public class GameModeFactory : MonoBehaviour
	{
		public MainMenuGameMode CreateMainMenu()
		{
			// Views for the main menu group are loaded before the mode exists, and UI dependencies
			// are resolved only after the mode itself is resolved.
			UI.Instance.LoadViews(GameLoopGroup.MainMenu);
			var mode = Instantiate(_mainMenuPrefab);

			_state.Resolve(mode);
			UI.Instance.ResolveDependencies();
			return mode;
		}

		public SpaceGameMode CreateSpace()
		{
			var spaceBuilder = _state.Get<SpaceBuilder>();
			spaceBuilder.Create();
			// Result is read after Create, so it reflects this build.
			return spaceBuilder.Result;
		}

		public SpaceGameMode CreateSpace(JSONNode jsonNode)
		{
			var spaceBuilder = _state.Get<SpaceBuilder>();
			spaceBuilder.Create(jsonNode);
			return spaceBuilder.Result;
		}

		public DungeonGameMode CreateDungeon(InputMapData inputMapData, out DungeonCreationResult result)
		{
			var dungeonBuilder = _state.Get<DungeonBuilder>();
			// The out result comes from Create, while the mode comes from the builder's Result.
			result = dungeonBuilder.Create(inputMapData);
			return dungeonBuilder.Result;
		}

		public DungeonGameMode CreateDungeon(JSONNode jsonNode, InputMapData inputMapData)
		{
			var dungeonBuilder = _state.Get<DungeonBuilder>();
			dungeonBuilder.Create(jsonNode, inputMapData);
			return dungeonBuilder.Result;
		}

		private void OnDestroy()
		{
			// Removes this factory from the State on destruction.
			_state.Remove(this);
		}

		[SerializeField] private MainMenuGameMode _mainMenuPrefab;

		[InjectState]
		private readonly State _state;
	}
}
