// The start: plays the mod loader's part and the game's part, and no more, through the real
// plug-in and the stand-ins in stubs/. The first argument is the hammer's level (default 1).
using System;
using System.Linq;
using HammerRepairRadius;
using UnityEngine;

int level = args.Length > 0 ? int.Parse(args[0]) : 1;

// 1. The mod loader loads the plug-in; its settings come from BepInEx/config under this folder.
new GameObject("BepInEx_Manager").AddComponent<HammerRepairRadiusPlugin>();

// 2. The game makes its ObjectDB with its items and recipes in place before Awake runs.
GameObject gameMain = new GameObject("_GameMain");
gameMain.SetActive(false);
ObjectDB db = gameMain.AddComponent<ObjectDB>();
ItemDrop Item(string name)
{
    ItemDrop item = new GameObject(name).AddComponent<ItemDrop>();
    item.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
    db.m_items.Add(item.gameObject);
    return item;
}
ItemDrop hammer = Item("Hammer");
hammer.m_itemData.m_shared.m_useDurability = true;
hammer.m_itemData.m_shared.m_attack.m_attackAnimation = "swing_hammer";
ItemDrop wood = Item("Wood"), stone = Item("Stone");
Item("Flint");
db.m_recipes.Add(new Recipe
{
    m_item = hammer,
    m_resources = new[]
    {
        new Piece.Requirement { m_resItem = wood, m_amount = 3 },
        new Piece.Requirement { m_resItem = stone, m_amount = 2 },
    },
});
gameMain.SetActive(true);
Console.WriteLine($"Hammer max level: {hammer.m_itemData.m_shared.m_maxQuality}");
foreach (Piece.Requirement requirement in db.m_recipes[0].m_resources)
    Console.WriteLine($"  {requirement.m_resItem.name}: {requirement.m_amount} to craft, {requirement.m_amountPerLevel} x (level - 1) to upgrade");

// 3. A small base: a workbench, pieces built with it, a ward that does not permit the player.
T Spawn<T>(string name, float x, float z) where T : Component, new()
{
    GameObject gameObject = new GameObject(name);
    gameObject.transform.position = new Vector3(x, 0f, z);
    return gameObject.AddComponent<T>();
}
CraftingStation workbench = Spawn<CraftingStation>("piece_workbench", -1f, 0f);
workbench.m_name = "$piece_workbench";
Spawn<PrivateArea>("guard_stone", 0f, -3f).m_radius = 2f;
var layout = new[]
{
    (name: "$piece_woodwall", x: 2f, z: 0f, health: 40f),
    (name: "$piece_woodwall", x: 4f, z: 0f, health: 70f),
    (name: "$piece_stonewall", x: 6f, z: 0f, health: 20f),
    (name: "$piece_woodwall", x: 7f, z: 0f, health: 100f),
    (name: "$piece_stonewall", x: 9.5f, z: 0f, health: 50f),
    (name: "$piece_woodwall", x: 0f, z: -3f, health: 30f),
};
Piece[] pieces = layout.Select(p =>
{
    Piece piece = Spawn<Piece>(p.name, p.x, p.z);
    piece.m_name = p.name;
    piece.m_craftingStation = workbench;
    piece.m_creator = 1;
    piece.gameObject.AddComponent<WearNTear>().m_healthNow = p.health;
    return piece;
}).ToArray();
Player player = Spawn<Player>("Player", 0f, 0f);
Player.m_localPlayer = player;
player.m_placeMode = true;
player.m_hoveringPiece = pieces[0];

// 4. The local player swings the hammer at the nearest piece.
ItemDrop.ItemData tool = hammer.m_itemData;
tool.m_quality = level;
Console.WriteLine($"\nSwinging a level {level} hammer at the piece 2 m away:");
player.Repair(tool, null);
foreach (Piece piece in pieces)
{
    string ward = PrivateArea.CheckAccess(piece.transform.position, 0f, false, false) ? "" : ", under a ward";
    Console.WriteLine($"  {Localization.instance.Localize(piece.m_name)} {Vector3.Distance(player.transform.position, piece.transform.position):0.#} m away{ward}: " +
        $"health {piece.GetComponent<WearNTear>().GetHealthPercentage():P0}");
}
Console.WriteLine($"Stamina: {player.m_stamina}, hammer durability: {tool.m_durability}");

// 5. The hammer's tooltip, and the upgrade screen's, which shows the next level.
Console.WriteLine($"\nTooltip at level {level}:\n{ItemDrop.ItemData.GetTooltip(tool, level, false)}");
Console.WriteLine($"\nUpgrade screen, level {level + 1}:\n{ItemDrop.ItemData.GetTooltip(tool, level + 1, true)}");
