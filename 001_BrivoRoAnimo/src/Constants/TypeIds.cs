namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// The kinds of grid objects. Older and display names are aliases of the same value, so a value
    /// read under any of its names finds the same ObjectInfo. Values are stored by name in JSON.
    /// </summary>
    public enum TypeIds
    {
        None = 0,
        NONE = None,
        Default = None,

        /// <summary>
        /// The Animo character; every name a character goes by is this kind.
        /// </summary>
        Character = 1,
        Player = Character,
        UI_Character = Character,
        Animo = Character,
        Autonimo = Character,
        I_Basic = Character,

        Crystal = 2,
        Apple = Crystal,
        Peacefly = Crystal,
        Reward = Crystal,
        Spark = Crystal,

        Obstacle = 3,
        Cactus = Obstacle,
        Wall = Obstacle,

        NpcObstacle = 4,
        QuestMarker = 5,
        Axe = 6,
        Ball = 7,
        BALL = Ball,
        Bat = 8,
        BlockMaker = 9,
        BluePaintBrush = 10,
        BluePaint = 11,
        RedPaintBrush = 12,
        RedPaint = 13,
        DestructibleProp = 14,
        Dog = 15,
        FakeAgent = 16,
        Fire = 17,
        SacredHearth = Fire,
        Flamethrower = 18,
        Flower = 19,
        FLOWER = Flower,
        FlorettoBallCyan = Flower,
        FlowerSeed = 20,
        FlowerSprout = 21,
        WiltedFlower = 22,
        Flute = 23,
        LargeSnowball = 24,
        LARGE_SNOWBALL = LargeSnowball,
        SmallSnowball = 25,
        SnowballHeap = 26,
        SnowPal = 27,
        Salamander = 28,
        Shovel = 29,
        Torch = 30,
        TreeFruit = 31,
        TREE_FRUIT = TreeFruit,
        Tree = 32,
        TREE = Tree,
        TreeSprout = 33,
        TREE_SPROUT = TreeSprout,
        TreeWithFruits = 34,
        TREE_WITH_FRUITS = TreeWithFruits,
        WiltedTree = 35,
        WaterGun = 36,
        ItemBlock = 37,
        Cannon = 38,
        CoinKiosk = 39,
        LockableGate = 40,

        /// <summary>
        /// A compass target that stands for characters rather than an object kind.
        /// </summary>
        CharacterSensor = 41,
    }
}
