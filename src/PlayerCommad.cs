/*
 * Defines the player input commands, each a small object that reports its CmdType and carries only
 * the data that action needs. The data can be a target cell, a door, an obstacle, a creature, a
 * slot index, a firemode id or an item. Commands with no payload act on whatever state the handler
 * reads when it runs them. They are plain holders with no behaviour; they are queued in
 * PlayerCommandQueue and dispatched by Type.
 */
using UnityEngine;
using Random = UnityEngine.Random;


namespace MELLAFEN
{
    /// <summary>
    /// Target cell built from the given x and y. Throw, shoot and melee commands store their target
    /// the same way.
    /// </summary>
    public class MoveCommand : ICommand
    {
        public CmdType Type => CmdType.Move;

        public CellPosition target;
        
        public MoveCommand(int x, int y)
        {
            target= new CellPosition(x, y);
        }
    }

    public class ThrowCommand : ICommand
    {
        public CmdType Type => CmdType.ThrowCommand;

        public CellPosition target;
        
        public ThrowCommand(int x, int y)
        {
            target= new CellPosition(x, y);
        }
    }

    /// <summary>
    /// Holds the door itself instead of a cell, so the handler acts on that exact instance.
    /// </summary>
    public class CloseDoorCommand :ICommand
    {
        public CmdType Type => CmdType.CloseDoor;


        public Door target;

        public CloseDoorCommand(Door door)
        {
            target = door;
        }
    }


    public class ShowDoorActionsListCommand :ICommand
    {
        public CmdType Type => CmdType.ShowDoorActionsList;


        public Door target;

        public ShowDoorActionsListCommand(Door door)
        {
            target = door;
        }
    }

    
    public class ShootCommand : ICommand
    {
        public CmdType Type => CmdType.Shoot;

        public CellPosition target;
        
        public ShootCommand(int x, int y)
        {
            target= new CellPosition(x, y);
        }
    }

    /// <summary>
    /// Carries no data; which item to take is left to the handler.
    /// </summary>
    public class TakeItemCommand : ICommand
    {
        public CmdType Type => CmdType.TakeItem;
    }

    public class ReloadWeaponCommand : ICommand
    {
        public CmdType Type => CmdType.ReloadWeapon;
    }

    public class SwapWeaponCommand : ICommand
    {
        public CmdType Type => CmdType.SwapWeapon;
    }

    public class ActivateUltimatePerkCommand : ICommand
    {
        public CmdType Type => CmdType.ActivateUltimatePerk;
    }

    /// <summary>
    /// Index of the vest slot to use, stored as given with no range check.
    /// </summary>
    public class UseVestSlotCommand : ICommand
    {
        public CmdType Type => CmdType.UseVestSlot;
        public int slotIndex;

        public UseVestSlotCommand(int index)
        {
            slotIndex = index;
        }
    }

    /// <summary>
    /// Read-only after construction. IsSpendTurn tells the handler whether placing the item uses up
    /// the turn.
    /// </summary>
    public class UsePlaceableCommand : ICommand
    {
        public CmdType Type => CmdType.PlaceObject;
        
        private readonly BasePickupItem _item;
        private readonly bool _isSpendTurn;
        
        public BasePickupItem Item => _item;
        public bool IsSpendTurn => _isSpendTurn;

        public UsePlaceableCommand(BasePickupItem item, bool spendTurn)
        {
            _item = item;
            _isSpendTurn = spendTurn;
        }
    }

    /// <summary>
    /// Stores a Direction; how it changes the speed mode is up to the handler.
    /// </summary>
    public class ChangeSpeedModeCommand : ICommand
    {
        public CmdType Type => CmdType.ChangeSpeedMode;

        public Direction dir;

        public ChangeSpeedModeCommand(Direction d)
        {
            dir = d;
        }
    }

    public class InteractObjCommand : ICommand
    {
        public CmdType Type => CmdType.InteractObstacle;
        public MapObstacle target;

        public InteractObjCommand(MapObstacle mapObstacle)
        {
            target = mapObstacle;
        }
    }

    public class ShowOptionsMonsterCommand : ICommand
    {
        public CmdType Type => CmdType.ShowOptionsMonster;
        public Creature target;
        public bool showAfterSelectShoot;

        /// <summary>
        /// The fallbackSelectShoot argument is stored as showAfterSelectShoot and is false unless
        /// the caller passes true.
        /// </summary>
        public ShowOptionsMonsterCommand(Creature monster, bool fallbackSelectShoot = false)
        {
            target = monster;
            showAfterSelectShoot = fallbackSelectShoot;
        }
    }

    public class ChangeFiremodeCommand : ICommand
    {
        public CmdType Type => CmdType.ChangeFiremode;

        /// <summary>
        /// The firemode is given as a string id rather than an object.
        /// </summary>
        public string firemodeId;

        public ChangeFiremodeCommand(string firemode)
        {
            firemodeId = firemode;
        }
    }

    public class MeleeObjCommand : ICommand
    {
        public CmdType Type => CmdType.MeleeObject;

        public CellPosition target;
        
        public MeleeObjCommand(int x, int y)
        {
            target= new CellPosition(x, y);
        }
    }

    public class PushAllyCommand : ICommand
    {
        public CmdType Type => CmdType.PushAlly;
        /// <summary>
        /// The ally monster to push, held by reference.
        /// </summary>
        public Monster target;

        public PushAllyCommand(Monster target)
        {
            this.target = target;
        }
    }
}
