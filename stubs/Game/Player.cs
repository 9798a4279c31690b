// Stand-in for the game's characters: the local player with stamina, eitr, build mode, the piece it
// hovers, its messages, and the game's own hammer repair of one piece.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    protected ZSyncAnimation m_zanim = new ZSyncAnimation();

    public ZDOID GetZDOID() => new ZDOID();
}

public class Player : Character
{
    public static Player m_localPlayer;

    public float m_stamina = 100f;
    public float m_eitr;
    public float m_buildStamina = 10f;
    public bool m_placeMode;
    public bool m_noPlacementCost;
    public Piece m_hoveringPiece;
    public string m_lastMessage;

    private float GetBuildStamina() => m_buildStamina;

    public Piece GetHoveringPiece() => m_hoveringPiece;

    public bool InPlaceMode() => m_placeMode;

    public bool HaveStamina(float amount) => m_stamina >= amount;

    public void UseStamina(float amount) => m_stamina = Math.Max(0f, m_stamina - amount);

    public bool HaveEitr(float amount) => m_eitr >= amount;

    public void UseEitr(float amount) => m_eitr = Math.Max(0f, m_eitr - amount);

    /// <summary>Turns the body to the camera's direction; nothing is drawn here.</summary>
    public void FaceLookDirection()
    {
    }

    public void Message(MessageHud.MessageType type, string msg)
    {
        m_lastMessage = Localization.instance.Localize(msg);
        Console.WriteLine($"[{type}] {m_lastMessage}");
    }

    /// <summary>
    /// The game calls this when the local player swings the hammer in build mode; it repairs the one
    /// hovered piece, under the station and ward rules, and pays stamina and durability.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        Piece piece = InPlaceMode() ? GetHoveringPiece() : null;
        WearNTear wnt = piece != null ? piece.GetComponent<WearNTear>() : null;
        if (wnt == null) return;

        if (piece.m_craftingStation != null && !m_noPlacementCost &&
            CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position) == null &&
            !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoBuildCost))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingstation");
            return;
        }
        if (!PrivateArea.CheckAccess(piece.transform.position, 0f, true, false))
        {
            Message(MessageHud.MessageType.Center, "$msg_privatezone");
            return;
        }
        if (!wnt.Repair())
        {
            Message(MessageHud.MessageType.TopLeft, piece.m_name + " $msg_doesnotneedrepair");
            return;
        }

        piece.m_placeEffect.Create(piece.transform.position, piece.transform.rotation, null, 1f, -1, GetZDOID());
        Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$msg_repaired", piece.m_name));
        UseStamina(GetBuildStamina());
        UseEitr(toolItem.m_shared.m_attack.m_attackEitr);
        if (toolItem.m_shared.m_useDurability)
            toolItem.m_durability -= toolItem.m_shared.m_useDurabilityDrain * Game.m_durabilityRate;
    }
}

public class ZSyncAnimation
{
    public string m_lastTrigger;

    public void SetTrigger(string name) => m_lastTrigger = name;
}

public struct ZDOID
{
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}
