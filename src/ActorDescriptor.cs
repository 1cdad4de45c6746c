using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Look of an actor (a body a creature is built on): skins, hair and armour parts, collider
    /// and shadow, blood and corpse behaviour, and the dummy sprites of the inventory screens.
    /// LoadedMesh is not serialized: Data.Load unpacks it from the actor's packed mesh asset.
    /// </summary>
    [CreateAssetMenu(fileName = "New Actor", menuName = "Data/Descriptors/Actor")]
    public class ActorDescriptor : ScriptableObject
    {
        [SerializeField] private List<Texture> _skin = new List<Texture>();
        [SerializeField] private Texture _hairTexture;
        [SerializeField] private List<HairArchType> _hairArchTypes = new List<HairArchType>();
        [SerializeField] private List<ArmorArchType> _armorArchTypes = new List<ArmorArchType>();

        [SerializeField] private Vector2 _boxColliderSize = Vector2.one;
        [SerializeField] private Vector2 _boxColliderOffset;
        [SerializeField] private bool _bigShadow;

        /// <summary>
        /// Height above the creature of the stun, sleep and poison marks.
        /// </summary>
        [SerializeField] private float _activityStatusY;

        [SerializeField] private LiquidType _blood = LiquidType.Red;
        [SerializeField] private bool _putBlood = true;
        [SerializeField] private bool _putBloodCorners;
        [SerializeField] private bool _interactWithBloodTrail = true;
        [SerializeField] private bool _putCorpse = true;
        [SerializeField] private bool _deathDissolveEffect;
        [SerializeField] private Sprite[] _deathBloodAnimSprites = new Sprite[0];
        [SerializeField] private int _deathAnimFrameRate = 10;
        [SerializeField] private bool _shakeCameraOnMove;

        [SerializeField] private Sprite _inventoryDummySprite;
        [SerializeField] private Sprite _inventoryDummyLinesSprite;

        public List<Texture> Skin => _skin;
        public Texture HairTexture => _hairTexture;
        public List<HairArchType> HairArchTypes => _hairArchTypes;
        public List<ArmorArchType> ArmorArchTypes => _armorArchTypes;

        public Vector2 BoxColliderSize => _boxColliderSize;
        public Vector2 BoxColliderOffset => _boxColliderOffset;
        public bool BigShadow => _bigShadow;
        public float ActivityStatusY => _activityStatusY;

        public LiquidType Blood => _blood;
        public bool PutBlood => _putBlood;
        public bool PutBloodCorners => _putBloodCorners;
        public bool InteractWithBloodTrail => _interactWithBloodTrail;
        public bool PutCorpse => _putCorpse;
        public bool DeathDissolveEffect => _deathDissolveEffect;
        public Sprite[] DeathBloodAnimSprites => _deathBloodAnimSprites;
        public int DeathAnimFrameRate => _deathAnimFrameRate;
        public bool ShakeCameraOnMove => _shakeCameraOnMove;

        public Sprite InventoryDummySprite => _inventoryDummySprite;
        public Sprite InventoryDummyLinesSprite => _inventoryDummyLinesSprite;

        public PackedActorMesh LoadedMesh { get; set; }
    }
}
