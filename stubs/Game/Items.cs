// Stand-in for the game's items: item prefabs and their data, recipes, and the ObjectDB that holds
// them, with the tooltip the game shows for an item.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    private void Awake() => m_itemData.m_dropPrefab = gameObject;

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_quality = 1;
        public float m_durability = 100f;

        /// <summary>The tooltip of an item at a quality level; the upgrade screen asks for the next one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting)
        {
            string text = Localization.instance.Localize(item.m_shared.m_name) + $"\nQuality: {qualityLevel}";
            if (item.m_shared.m_useDurability)
                text += $"\nDurability: {item.m_shared.m_maxDurability:0}";
            return text;
        }

        public class SharedData
        {
            public string m_name = "";
            public int m_maxQuality = 1;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_useDurabilityDrain = 1f;
            public Attack m_attack = new Attack();
        }
    }
}

public class Attack
{
    public string m_attackAnimation = "";
    public float m_attackEitr;
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);

    /// <summary>Takes the other database's items and recipes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
    }
}
