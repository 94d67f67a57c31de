/*
 * The lab's word to the rest of the kit: while the lab sweeps, rooms leave their residents alone.
 */
namespace BossKit.Lab;

/// <summary>
/// What the lab tells the kit's rooms.
/// </summary>
internal static class LabBridge
{
    /// <summary>
    /// Set while the lab sweeps through rooms; staging stays off for as long as it is set.
    /// </summary>
    public static bool Sweeping { get; set; }
}
