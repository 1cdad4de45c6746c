/*
 * Represents a placed object on the cell map. It gathers the MapObstacleComponent behaviours on
 * its GameObject, caches typed references to known kinds, and fans out rendering, highlight,
 * visual refresh and health events to each component. Initialize must run before most members: it
 * sizes the object from its sprite, places it through the map renderer, computes occupied cells,
 * initializes components, then sets grid flags. Damage through Injure or Kill goes to the Door or
 * ObstacleHealth, notifies components, and can release occupancy so the grid recomputes corridors.
 * OnManualLoad restores saved values onto components that already exist, matching them by type
 * name.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
	public class MapObstacle : MonoBehaviour, IDestroyable, IHighlighted, IManualLoad
	{
		[Save]
		public string ObjName { get; private set; }

		[Save]
		public bool OptionsAvailable { get; private set; }

		[Save]
		public int UniqueId { get; set; }

		public bool LockVisualUpdate { get; set; }

		public List<MapObstacleCategory> Categories
		{
			get
			{
				return this._categories;
			}
		}

		/// <summary>
		/// Typed shortcuts filled by Initialize; if several components match one type, the last one
		/// in component order wins.
		/// </summary>
		public Store Store { get; private set; }

		public CorpseStorage CorpseStorage { get; private set; }

		public Door Door { get; private set; }

		public Window Window { get; private set; }

		public InteractElevator Elevator { get; private set; }

		public InterfloorLadder Ladder { get; private set; }

		public Dislocator Dislocator { get; private set; }

		public ObstacleHealth ObstacleHealth { get; private set; }

		public ObjectiveObstacle ObjectiveObstacle { get; private set; }

		public QuestInteractiveStorage QuestStorage { get; private set; }

		public Jammer Jammer { get; private set; }

		public SpriteRenderer Renderer
		{
			get
			{
				return this.spRenderer;
			}
		}

		public BoxCollider2D BoxCollider
		{
			get
			{
				return this.boxCollider;
			}
		}

		public CellPosition Position
		{
			get
			{
				return this.pos;
			}
		}

		public CellPosition Offset
		{
			get
			{
				return this._offset;
			}
			set
			{
				this._offset = value;
			}
		}

		public IEnumerable<MapObstacleComponent> Components
		{
			get
			{
				return this._comps;
			}
		}

		public bool IsRendering { get; private set; }

		/// <summary>
		/// True if any component reports interactable. It needs the component list built by
		/// Initialize or InitializeForGameEditor.
		/// </summary>
		public bool Interactable
		{
			get
			{
				bool flag = false;
				using (List<MapObstacleComponent>.Enumerator enumerator = this._comps.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						MapObstacleComponent mapObstacleComponent = enumerator.Current;
						flag |= mapObstacleComponent.IsInteractable;
					}
				}
				return flag;
			}
		}

		/// <summary>
		/// Attackable while either the health component or the door has health left; a door counts
		/// even when there is no health component.
		/// </summary>
		public bool IsAttackable
		{
			get
			{
				return (this.ObstacleHealth != null && this.ObstacleHealth.Health > 0) || (this.Door != null && this.Door.Health > 0);
			}
		}

		public bool AttackAsPrimaryAction
		{
			get
			{
				bool flag = false;
				using (List<MapObstacleComponent>.Enumerator enumerator = this._comps.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						MapObstacleComponent mapObstacleComponent = enumerator.Current;
						flag |= mapObstacleComponent.AttackAsPrimaryAction;
					}
				}
				return flag;
			}
		}

		/// <summary>
		/// The setter raises OnOccupyDirty only on an actual change. Initialize and OnManualLoad
		/// write _occupy directly and raise nothing.
		/// </summary>
		public bool Occupy
		{
			get
			{
				return this._occupy;
			}
			set
			{
				bool flag = this._occupy != value;
				this._occupy = value;
				if (flag)
				{
					this.OnOccupyDirty(this);
				}
			}
		}

		/// <summary>
		/// Snapshot of Interactable taken near the end of Initialize, after every component is
		/// initialized.
		/// </summary>
		public bool IsInteractableByDefault { get; private set; }

		public List<CellPosition> OccupiedCells { get; private set; }

		public Sprite DefaultSprite
		{
			get
			{
				return this._normalSp;
			}
			set
			{
				this._normalSp = value;
			}
		}

		/// <summary>
		/// Starts with an empty handler so the Occupy setter can raise it without a null check;
		/// OnDestroy clears it.
		/// </summary>
		public event Action<MapObstacle> OnOccupyDirty = delegate(MapObstacle a)
		{
		};

		/// <summary>
		/// Creates no components; it loads each saved entry into existing components of matching
		/// type. UniqueId and _occupy are optional keys, while OptionsAvailable is read
		/// unconditionally.
		/// </summary>
		public void OnManualLoad(JSONNode jsonNode)
		{
			if (jsonNode.HasKey("UniqueId"))
			{
				this.UniqueId = jsonNode["UniqueId"].AsInt;
			}
			this.OptionsAvailable = jsonNode["OptionsAvailable"].AsBool;
			if (jsonNode.HasKey("_occupy"))
			{
				this._occupy = jsonNode["_occupy"].AsBool;
			}
			foreach (JSONNode jsonnode in jsonNode["_comps"].AsArray.Children)
			{
				string value = jsonnode["Type"].Value;
				// Entries saved as StoreWithSpecialDrop load into the Store component.
				if (value == "StoreWithSpecialDrop")
				{
					value = "Store";
				}
				// Assembly.GetType needs the namespace-qualified name and gives null for an
				// unknown one, which then matches no component.
				Type type = typeof(MapObstacle).Assembly.GetType(value);
				// The match is on exact type, so subclasses are skipped and every component of
				// that exact type receives the same entry.
				foreach (MapObstacleComponent mapObstacleComponent in this._comps)
				{
					if (mapObstacleComponent.GetType() == type)
					{
						IManualLoad manualLoad = mapObstacleComponent as IManualLoad;
						if (manualLoad != null)
						{
							manualLoad.OnManualLoad(jsonnode["Content"]);
						}
						else
						{
							LoadFromJSON.LoadFieldsAndProperties(mapObstacleComponent, jsonnode["Content"], true);
						}
						// OnAfterLoad runs straight after each component's own load, before later
						// entries are processed.
						IAfterLoad afterLoad = mapObstacleComponent as IAfterLoad;
						if (afterLoad != null)
						{
							afterLoad.OnAfterLoad();
						}
					}
				}
			}
			// One refresh after every entry is applied, so visuals reflect the restored state.
			this.RefreshVisual();
		}

		/// <summary>
		/// Records the flag, toggles the sprite renderer if there is one, and passes the flag to
		/// each component.
		/// </summary>
		public void SetRendering(bool isRendering)
		{
			this.IsRendering = isRendering;
			if (this.Renderer != null)
			{
				this.Renderer.enabled = isRendering;
			}
			using (List<MapObstacleComponent>.Enumerator enumerator = this._comps.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MapObstacleComponent mapObstacleComponent = enumerator.Current;
					mapObstacleComponent.SetRendering(isRendering);
				}
			}
		}

		/// <summary>
		/// Chooses the cell to target. It returns Position with no occupied cells, the single cell
		/// when there is one, the requested cell if occupied, otherwise the first. Example: with
		/// cells (4,2) and (5,2), a request for (5,2) returns (5,2), while (9,9) returns (4,2).
		/// </summary>
		public CellPosition GetPosition(CellPosition specificPart)
		{
			if (this.OccupiedCells == null || this.OccupiedCells.Count == 0)
			{
				return this.Position;
			}
			if (this.OccupiedCells.Count == 1)
			{
				return this.OccupiedCells[0];
			}
			foreach (CellPosition cellPosition in this.OccupiedCells)
			{
				if (cellPosition.Equals(specificPart))
				{
					return specificPart;
				}
			}
			return this.OccupiedCells[0];
		}

		/// <summary>
		/// Keeps the occupied cells that have at least one of their eight neighbours outside the
		/// object and flagged reachable on the grid. TryNearestPathExposedCell reads the result, so
		/// this must run first.
		/// </summary>
		public void CalculateExposedCells()
		{
			this._exposedCells = new List<CellPosition>();
			foreach (CellPosition cellPosition in this.OccupiedCells)
			{
				bool flag = false;
				for (int i = -1; i <= 1; i++)
				{
					for (int j = -1; j <= 1; j++)
					{
						CellPosition cellPosition2 = new CellPosition(cellPosition.X + i, cellPosition.Y + j);
						// The centre cell and the object's other cells are skipped, so only
						// outside neighbours count.
						if (!this.OccupiedCells.Contains(cellPosition2))
						{
							MapCell cell = this._mapGrid.GetCell(cellPosition2, true);
							if (cell != null && cell.ReachableCellFlag)
							{
								flag = true;
								break;
							}
						}
					}
					// Both breaks stop scanning at the first reachable outside neighbour.
					if (flag)
					{
						break;
					}
				}
				if (flag)
				{
					this._exposedCells.Add(cellPosition);
				}
			}
		}

		/// <summary>
		/// Lighter editor setup: measures the sprite and binds components with SetObstacle instead
		/// of Initialize. It stores the position without moving the transform and computes occupied
		/// cells. It sets no typed shortcuts, grid flags or occupancy.
		/// </summary>
		public void InitializeForGameEditor(CellPosition pos, CellPosition offset)
		{
			this._normalSp = this.spRenderer.sprite;
			if (this._normalSp)
			{
				this._width = (int)this._normalSp.textureRect.width;
				this._height = (int)this._normalSp.textureRect.height;
				if (this._overridenWidth > 0)
				{
					this._width = this._overridenWidth;
				}
				if (this._overridenHeight > 0)
				{
					this._height = this._overridenHeight;
				}
			}
			this._comps = new List<MapObstacleComponent>(base.GetComponents<MapObstacleComponent>());
			foreach (MapObstacleComponent mapObstacleComponent in this._comps)
			{
				mapObstacleComponent.SetObstacle(this);
			}
			this._offset = offset;
			this.pos = pos;
			this.OccupiedCells = new List<CellPosition>();
			this.CalculateAllCellsObjectOccupies(this.OccupiedCells, true);
		}

		public void Initialize(string objName, CellPosition pos, CellPosition offset)
		{
			this.ObjName = objName;
			this._normalSp = this.spRenderer.sprite;
			// The sprite's texture rect size gives the pixel footprint; each nonzero override
			// replaces its dimension.
			if (this._normalSp)
			{
				this._width = (int)this._normalSp.textureRect.width;
				this._height = (int)this._normalSp.textureRect.height;
				if (this._overridenWidth > 0)
				{
					this._width = this._overridenWidth;
				}
				if (this._overridenHeight > 0)
				{
					this._height = this._overridenHeight;
				}
			}
			this._comps = new List<MapObstacleComponent>(base.GetComponents<MapObstacleComponent>());
			// Door, Store and ObstacleHealth are cleared before the scan; the other shortcuts are
			// only assigned when a match is found.
			this.IsInteractableByDefault = false;
			this.Door = null;
			this.Store = null;
			this.ObstacleHealth = null;
			// Position is stored before occupied cells are computed, because
			// CalculateAllCellsObjectOccupies reads pos and _offset.
			this.InitializePosition(pos, offset);
			this.UpdateRenderMode();
			this.OccupiedCells = new List<CellPosition>();
			// Passing true keeps the footprint even with NoCellOccupy; that case instead turns
			// _occupy off at the end.
			this.CalculateAllCellsObjectOccupies(this.OccupiedCells, true);
			foreach (MapObstacleComponent mapObstacleComponent in this._comps)
			{
				// Components are initialized only after the position and occupied cells are set.
				mapObstacleComponent.Initialize(this);
				Store store = mapObstacleComponent as Store;
				if (store != null)
				{
					this.Store = store;
				}
				Door door = mapObstacleComponent as Door;
				if (door != null)
				{
					this.Door = door;
				}
				CorpseStorage corpseStorage = mapObstacleComponent as CorpseStorage;
				if (corpseStorage != null)
				{
					this.CorpseStorage = corpseStorage;
				}
				Window window = mapObstacleComponent as Window;
				if (window != null)
				{
					this.Window = window;
				}
				ObstacleHealth obstacleHealth = mapObstacleComponent as ObstacleHealth;
				if (obstacleHealth != null)
				{
					this.ObstacleHealth = obstacleHealth;
				}
				InteractElevator interactElevator = mapObstacleComponent as InteractElevator;
				if (interactElevator != null)
				{
					this.Elevator = interactElevator;
				}
				InterfloorLadder interfloorLadder = mapObstacleComponent as InterfloorLadder;
				if (interfloorLadder != null)
				{
					this.Ladder = interfloorLadder;
				}
				Dislocator dislocator = mapObstacleComponent as Dislocator;
				if (dislocator != null)
				{
					this.Dislocator = dislocator;
				}
				Jammer jammer = mapObstacleComponent as Jammer;
				if (jammer != null)
				{
					this.Jammer = jammer;
				}
				ObjectiveObstacle objectiveObstacle = mapObstacleComponent as ObjectiveObstacle;
				if (objectiveObstacle != null)
				{
					this.ObjectiveObstacle = objectiveObstacle;
				}
				QuestInteractiveStorage questInteractiveStorage = mapObstacleComponent as QuestInteractiveStorage;
				if (questInteractiveStorage != null)
				{
					this.QuestStorage = questInteractiveStorage;
				}
			}
			// Components learn the renderer's current enabled state, then all refresh.
			this.SetRendering(this.spRenderer.enabled);
			this.RefreshVisual();
			this.IsInteractableByDefault = this.Interactable;
			this.OptionsAvailable = this.HasComponent<HealStation>() || this.HasComponent<StationScanner>();
			// The collider is enabled only for interactable obstacles or ones with a health
			// component.
			this.boxCollider.enabled = (this.Interactable || this.ObstacleHealth != null);
			this.Highlight(false, false);
			// Each elevator cell, and the cell whose Y is one less, gets the maximum short health.
			if (this.Elevator != null)
			{
				foreach (CellPosition cellPosition in this.OccupiedCells)
				{
					MapCell cell = this._mapGrid.GetCell(cellPosition, true);
					if (cell != null)
					{
						cell.health = short.MaxValue;
						cell = this._mapGrid.GetCell(new CellPosition(cellPosition.X, cellPosition.Y - 1), true);
						if (cell != null)
						{
							cell.health = short.MaxValue;
						}
					}
				}
			}
			if (this.HasComponent<BlockSight>())
			{
				foreach (CellPosition position in this.OccupiedCells)
				{
					this._mapGrid.GetCell(position, true).isObjBlockSight = true;
				}
			}
			// NoCellOccupy or RemoveAfterInit leave the object non-occupying; the field is written
			// directly, so OnOccupyDirty does not fire.
			if (this.HasComponent<NoCellOccupy>() || this.HasComponent<RemoveAfterInit>())
			{
				this._occupy = false;
				return;
			}
			this._occupy = true;
		}

		/// <summary>
		/// True when the cell is within one step of any occupied cell, diagonals and the occupied
		/// cells themselves included; false when no cells are computed.
		/// </summary>
		public bool IsNeighbourCell(CellPosition cell)
		{
			if (this.OccupiedCells != null)
			{
				foreach (CellPosition cellPosition in this.OccupiedCells)
				{
					if (Mathf.Abs(cellPosition.X - cell.X) <= 1 && Mathf.Abs(cellPosition.Y - cell.Y) <= 1)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// With &lt;=, ties go to the later cell in the list; with no occupied cells the result is
		/// CellPosition.Zero.
		/// </summary>
		public CellPosition NearestOccupiedCell(CellPosition pos)
		{
			CellPosition result = CellPosition.Zero;
			int num = int.MaxValue;
			if (this.OccupiedCells != null)
			{
				foreach (CellPosition cellPosition in this.OccupiedCells)
				{
					int num2 = CellPosition.Distance(pos, cellPosition);
					if (num2 <= num)
					{
						num = num2;
						result = cellPosition;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reads the list built by CalculateExposedCells and returns the exposed cell with the
		/// smallest Distance to the seeker.
		/// </summary>
		public bool TryNearestPathExposedCell(CellPosition seekerPosition, out CellPosition exposedPosition)
		{
			if (this._exposedCells.Count == 0)
			{
				exposedPosition = CellPosition.Zero;
				return false;
			}
			exposedPosition = this._exposedCells.GetMinItem((CellPosition cell) => CellPosition.Distance(cell, seekerPosition));
			return true;
		}

		public bool IsOccupyCell(CellPosition cell)
		{
			if (this.OccupiedCells != null)
			{
				foreach (CellPosition cellPosition in this.OccupiedCells)
				{
					if (cellPosition.Equals(cell))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Converts the pixel footprint into grid cells, 28 units per cell. The result list is
		/// cleared first, and nonzero overrides also overwrite the cached size.
		/// </summary>
		public void CalculateAllCellsObjectOccupies(List<CellPosition> result, bool ignoreNoOccupyComp = false)
		{
			result.Clear();
			// NoCellOccupy yields no cells unless the caller passes ignoreNoOccupyComp.
			if (this.HasComponent<NoCellOccupy>() && !ignoreNoOccupyComp)
			{
				return;
			}
			// ForceCellOccupy always yields just the anchor cell.
			if (this.HasComponent<ForceCellOccupy>())
			{
				result.Add(this.pos);
				return;
			}
			if (this._overridenWidth > 0)
			{
				this._width = this._overridenWidth;
			}
			if (this._overridenHeight > 0)
			{
				this._height = this._overridenHeight;
			}
			// Size shrinks by 2 and offset grows by 1, trimming one unit from each edge of the
			// footprint.
			int num = this._width - 2;
			int num2 = this._height - 2;
			CellPosition offset = new CellPosition(this._offset.X + 1, this._offset.Y + 1);
			int num3 = this.pos.X;
			int num4 = num / 2;
			// Middle shifts left by half the width, borrowing whole cells when the offset is too
			// small. Example: width 58 gives 56 and offset 10 becomes 11. Half is 28, which
			// exceeds 11, leaving 17. The start moves to pos.X-1 with offset 28-17=11. With width
			// 20 instead, half is 9 and the offset becomes 2 in the same cell.
			if (this._occupyAlign == MapObstacle.OccupyAlign.Middle)
			{
				if (num4 > offset.X)
				{
					num4 -= offset.X;
					num3 -= 1 + num4 / 28;
					offset.X = 28 - num4 % 28;
				}
				else
				{
					offset.X -= num4;
				}
			}
			this.CellSquare(num3, this.pos.Y, offset, num, num2, result);
		}

		/// <summary>
		/// Moves the transform to the world point for the cell plus offset; it does not recompute
		/// occupied cells.
		/// </summary>
		public void InitializePosition(CellPosition pos, CellPosition offset)
		{
			this._offset = offset;
			base.transform.position = this._mapRenderer.ConvertPosAndOffsetToWorld(pos, offset);
			this.pos = pos;
		}

		public void SetRenderMode(MapObstacle.RenderMode renderMode)
		{
			this._renderMode = renderMode;
			this.UpdateRenderMode();
		}

		private void UpdateRenderMode()
		{
			MapObstacle.RenderMode renderMode = this._renderMode;
			// Any other mode value leaves the transform unchanged.
			if (renderMode != MapObstacle.RenderMode.Tilted)
			{
				if (renderMode != MapObstacle.RenderMode.Flat)
				{
					return;
				}
				Transform transform = this.Renderer.gameObject.transform;
				transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
				transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
				transform.localScale = new Vector3(1f, 1f, 1f);
			}
			else
			{
				Transform transform2 = this.Renderer.gameObject.transform;
				transform2.localPosition = new Vector3(transform2.localPosition.x, transform2.localPosition.y, 0f);
				// The sprite is rotated about X by -atan(tilt/collider height) in degrees and
				// stretched in Y by hypotenuse over height, so its projected height stays the
				// same. Example: tilt 0.33 and height 1 give about -18.3 degrees and a Y scale of
				// about 1.053.
				float num = -Mathf.Atan2(this._tiltLength, this.boxCollider.size.y) * 57.29578f;
				transform2.localRotation = Quaternion.Euler(num, 0f, 0f);
				float y = Mathf.Sqrt(this._tiltLength * this._tiltLength + this.boxCollider.size.y * this.boxCollider.size.y) / this.boxCollider.size.y;
				transform2.localScale = new Vector3(1f, y, 1f);
			}
		}

		/// <summary>
		/// Destroyed obstacles without remains are left untouched, and destroyed remains are forced
		/// unhighlighted unless the obstacle has an elevator. For stores, empty beats looted when
		/// choosing the colour. isDestroyable then overrides with the enemy colour.
		/// </summary>
		public void Highlight(bool val, bool isDestroyable = false)
		{
			if (this.ObstacleHealth != null && this.ObstacleHealth.Health <= 0 && !this.ObstacleHealth.KeepRemains)
			{
				return;
			}
			if (this.ObstacleHealth != null && this.ObstacleHealth.Health <= 0 && this.ObstacleHealth.KeepRemains && this.Elevator == null)
			{
				val = false;
			}
			Color color = Colors.Outline.InteractableObstacle;
			if (this.Store != null)
			{
				color = Colors.Outline.ContainerWithLoot;
				if (this.Store.storage.Empty)
				{
					color = Colors.Outline.ContainerEmpty;
				}
				else if (this.Store.Looted)
				{
					color = Colors.Outline.ContainerLooted;
				}
			}
			if (isDestroyable)
			{
				color = Colors.Outline.Enemy;
			}
			if (!val)
			{
				color = new Color(1f, 1f, 1f, 0f);
			}
			else
			{
				color.a = 0f;
			}
			// The outline takes the chosen colour at full alpha and is shown only while
			// highlighting.
			if (this.spriteOutline != null)
			{
				this.spriteOutline.color = new Color(color.r, color.g, color.b, 1f);
				this.spriteOutline.enabled = val;
			}
			if (this.spRenderer != null)
			{
				// While highlighting a destroyable target, the sprite takes the enemy fill colour;
				// its alpha always comes from the computed colour.
				Color color2 = (isDestroyable && val) ? Colors.Outline.ObstacleEnemyFill : color;
				color2.a = color.a;
				this.spRenderer.color = color2;
			}
			foreach (MapObstacleComponent mapObstacleComponent in this._comps)
			{
				mapObstacleComponent.Highlight(val);
			}
		}

		/// <summary>
		/// Toggles the outline without recolouring it, and forwards the flag to each component's
		/// Highlight.
		/// </summary>
		public void SetOutlineBorder(bool val)
		{
			if (this.spriteOutline != null)
			{
				this.spriteOutline.enabled = val;
			}
			foreach (MapObstacleComponent mapObstacleComponent in this._comps)
			{
				mapObstacleComponent.Highlight(val);
			}
		}

		/// <summary>
		/// Components refresh first, then the render-mode transform is reapplied.
		/// </summary>
		public void RefreshVisual()
		{
			foreach (MapObstacleComponent mapObstacleComponent in this._comps)
			{
				mapObstacleComponent.RefreshVisual();
			}
			this.UpdateRenderMode();
		}

		/// <summary>
		/// The search covers only the cached component list, and T is unconstrained, so interfaces
		/// work too.
		/// </summary>
		public bool HasComponent<T>()
		{
			foreach (MapObstacleComponent mapObstacleComponent in this._comps)
			{
				if (mapObstacleComponent is T)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Shadows Unity's GetComponent for these types, returning the first cached match or null.
		/// </summary>
		public T GetComponent<T>() where T : MapObstacleComponent
		{
			foreach (MapObstacleComponent mapObstacleComponent in this._comps)
			{
				T t = mapObstacleComponent as T;
				if (t != null)
				{
					return t;
				}
			}
			return default(T);
		}

		/// <summary>
		/// A door takes all non-missed damage itself and skips the health logic. Otherwise, damage
		/// up to the armour value does nothing; above it, armour is subtracted and the rest comes
		/// off health. Example: armour 3 and damage 10 remove 7, while damage 3 removes nothing.
		/// </summary>
		public void Injure(DamageHitInfo hitInfo, out bool shouldRemoveDestroyed, CellPosition attackerPos, float delay = 0f)
		{
			shouldRemoveDestroyed = false;
			if (this.Door != null && !hitInfo.wasMiss)
			{
				this.Door.ReceiveDamage((short)hitInfo.finalDmg);
				return;
			}
			if (this.ObstacleHealth == null || this.ObstacleHealth.Health <= 0)
			{
				return;
			}
			if (!hitInfo.wasMiss)
			{
				// The attacker position is recorded for every non-missed hit, even one the armour
				// fully absorbs.
				this.ObstacleHealth.LastIncomeDmgAttackerPos = attackerPos;
			}
			if (hitInfo.wasMiss || this.ObstacleHealth.Armor >= hitInfo.finalDmg)
			{
				return;
			}
			hitInfo.finalDmg -= this.ObstacleHealth.Armor;
			this.ObstacleHealth.Health -= hitInfo.finalDmg;
			// Components are notified before the removal flag is set, so they can react to the
			// killing hit.
			foreach (MapObstacleComponent mapObstacleComponent in this._comps)
			{
				mapObstacleComponent.OnMapObstacleHealthChanged(delay);
			}
			// The caller should remove the obstacle only if it died without remains. Passable
			// remains release occupancy instead, and each occupied cell recomputes its corridor.
			shouldRemoveDestroyed = (this.ObstacleHealth.Health <= 0 && !this.ObstacleHealth.KeepRemains);
			if (this.ObstacleHealth.KeepRemains && this.ObstacleHealth.Health <= 0 && this.ObstacleHealth.MakeRemainsPassable)
			{
				this.Occupy = false;
				using (List<CellPosition>.Enumerator enumerator2 = this.OccupiedCells.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						CellPosition position = enumerator2.Current;
						this._mapGrid.GetCell(position, true).CalculateCorridorOnPassableChange(this._mapGrid);
					}
				}
			}
		}

		/// <summary>
		/// Sets health straight to zero, bypassing armour and doors, then applies the same
		/// notification and remains handling as Injure. It does nothing without health or when
		/// health is already zero.
		/// </summary>
		public void Kill(out bool shouldRemoveDestroyed, float delay = 0f)
		{
			shouldRemoveDestroyed = false;
			if (this.ObstacleHealth == null || this.ObstacleHealth.Health <= 0)
			{
				return;
			}
			this.ObstacleHealth.Health = 0;
			foreach (MapObstacleComponent mapObstacleComponent in this._comps)
			{
				mapObstacleComponent.OnMapObstacleHealthChanged(delay);
			}
			shouldRemoveDestroyed = (this.ObstacleHealth.Health <= 0 && !this.ObstacleHealth.KeepRemains);
			if (this.ObstacleHealth.KeepRemains && this.ObstacleHealth.Health <= 0 && this.ObstacleHealth.MakeRemainsPassable)
			{
				this.Occupy = false;
				using (List<CellPosition>.Enumerator enumerator2 = this.OccupiedCells.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						CellPosition position = enumerator2.Current;
						this._mapGrid.GetCell(position, true).CalculateCorridorOnPassableChange(this._mapGrid);
					}
				}
			}
		}

		/// <summary>
		/// With no health component the resistance is zero.
		/// </summary>
		public float GetResist(string dmg)
		{
			if (this.ObstacleHealth != null)
			{
				return this.ObstacleHealth.GetResist(dmg);
			}
			return 0f;
		}

		/// <summary>
		/// Recursive walk across 28-unit cells, where num and num2 are how much of the remaining
		/// footprint lies in the current cell. The cell counts only when both exceed 9 units, or in
		/// X any amount with IgnoreWidthSquare. Then it recurses right and down with the leftover
		/// size at zero offset. Example: offset (20,0), size 30x20 has only 8 units in X, so it is
		/// skipped. It then recurses to x+1 with 22 units, which is added.
		/// </summary>
		private void CellSquare(int x, int y, CellPosition offset, int objWidth, int objHeight, List<CellPosition> occupiedCells)
		{
			int num = Mathf.Min(28 - offset.X, objWidth);
			int num2 = Mathf.Min(28 - offset.Y, objHeight);
			bool flag = this.HasComponent<IgnoreWidthSquare>();
			// | binds tighter than &&, so this reads (wide enough or IgnoreWidthSquare) and tall
			// enough.
			if (num > 9 | flag && num2 > 9)
			{
				bool flag2 = false;
				// The duplicate check is needed because the right and down recursions can both
				// reach the same diagonal cell.
				for (int i = 0; i < occupiedCells.Count; i++)
				{
					if (occupiedCells[i].X == x && occupiedCells[i].Y == y)
					{
						flag2 = true;
						break;
					}
				}
				if (!flag2)
				{
					occupiedCells.Add(new CellPosition(x, y));
				}
			}
			if (offset.X + objWidth > 28)
			{
				this.CellSquare(x + 1, y, new CellPosition(0, offset.Y), objWidth - num, objHeight, occupiedCells);
			}
			if (offset.Y + objHeight > 28)
			{
				this.CellSquare(x, y + 1, new CellPosition(offset.X, 0), objWidth, objHeight - num2, occupiedCells);
			}
		}

		private void OnDestroy()
		{
			this.OnOccupyDirty = null;
		}

		/// <summary>
		/// Nonzero values replace the sprite's pixel width and height in the footprint.
		/// </summary>
		[SerializeField]
		private int _overridenWidth;

		[SerializeField]
		private int _overridenHeight;

		[SerializeField]
		private List<MapObstacleCategory> _categories = new List<MapObstacleCategory>
		{
			MapObstacleCategory.Common
		};

		/// <summary>
		/// Middle centres the footprint horizontally on the anchor; Left uses the anchor offset
		/// unchanged.
		/// </summary>
		[SerializeField]
		private MapObstacle.OccupyAlign _occupyAlign = MapObstacle.OccupyAlign.Middle;

		[SerializeField]
		private MapObstacle.RenderMode _renderMode = MapObstacle.RenderMode.Tilted;

		/// <summary>
		/// Depth used by Tilted mode, in the same units as the collider height.
		/// </summary>
		[SerializeField]
		private float _tiltLength = 0.33f;

		public bool IgnoreVisibilitySystem;

		[Save]
		public bool WasExplored = true;

		public SpriteRenderer spRenderer;

		public SpriteOutline spriteOutline;

		public BoxCollider2D boxCollider;

		public string CurrentVisualStateId = "normal";

		[Inject(false)]
		private readonly MapGrid _mapGrid;

		[Inject(false)]
		private readonly MapRenderer _mapRenderer;

		[Save]
		private CellPosition _offset;

		[Save]
		private List<MapObstacleComponent> _comps;

		[Save]
		private bool _occupy;

		/// <summary>
		/// Anchor cell; the footprint is computed from it and _offset.
		/// </summary>
		[Save]
		public CellPosition pos;

		private Sprite _normalSp;

		private int _width;

		private int _height;

		/// <summary>
		/// Null until CalculateExposedCells runs.
		/// </summary>
		private List<CellPosition> _exposedCells;

		public enum OccupyAlign
		{
			Middle,
			Left
		}

		public enum RenderMode
		{
			Tilted,
			Flat
		}
	}
}
