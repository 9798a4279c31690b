// Stand-in for the game's building pieces: pieces alive in the world, their health, the crafting
// stations they are built with, wards, and the effects played on them.
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    private static readonly List<Piece> allPieces = new List<Piece>();

    public string m_name = "";
    public CraftingStation m_craftingStation;
    public EffectList m_placeEffect = new EffectList();
    /// <summary>The id of the player who built it; 0 for pieces of the world itself.</summary>
    public long m_creator;

    private void Awake() => allPieces.Add(this);

    private void OnDestroy() => allPieces.Remove(this);

    public bool IsPlacedByPlayer() => m_creator != 0;

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        foreach (Piece piece in allPieces)
            if (Vector3.Distance(p, piece.transform.position) < radius)
                pieces.Add(piece);
    }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public bool m_upgraderResource;
    }
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public float m_healthNow = 100f;

    public float GetHealthPercentage() => m_healthNow / m_health;

    /// <returns>False when the piece is already at full health.</returns>
    public bool Repair()
    {
        if (m_healthNow >= m_health) return false;
        m_healthNow = m_health;
        return true;
    }
}

public class CraftingStation : MonoBehaviour
{
    private static readonly List<CraftingStation> allStations = new List<CraftingStation>();

    public string m_name = "";
    public float m_rangeBuild = 20f;

    private void Awake() => allStations.Add(this);

    private void OnDestroy() => allStations.Remove(this);

    /// <returns>A station of that name whose build range covers the point, or null.</returns>
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point) =>
        allStations.Find(s => s.m_name == name && Vector3.Distance(s.transform.position, point) < s.m_rangeBuild);
}

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> allAreas = new List<PrivateArea>();

    public float m_radius = 32f;
    public bool m_permitsLocalPlayer;

    private void Awake() => allAreas.Add(this);

    private void OnDestroy() => allAreas.Remove(this);

    /// <returns>False when a ward that does not permit the local player covers the area.</returns>
    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        foreach (PrivateArea area in allAreas)
        {
            if (area.m_permitsLocalPlayer || Vector3.Distance(area.transform.position, point) > area.m_radius + radius)
                continue;
            return false;
        }
        return true;
    }
}

public class EffectList
{
    public int m_played;

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent, float scale, int variant, ZDOID owner)
    {
        m_played++;
        return new GameObject[0];
    }
}
