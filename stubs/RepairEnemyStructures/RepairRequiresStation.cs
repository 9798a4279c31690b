// Stand-in for the Repair Enemy Structures mod's component that names the station a piece needs
// for repair; AreaRepair looks it up by name.
namespace RepairEnemyStructures;

public class RepairRequiresStation : UnityEngine.MonoBehaviour
{
    public string StationName;
}
