/*
 * Combinable bit flags for system modes: each single option owns one bit, both external repeat
 * kinds include the IsExternalRepeat bit, and ScreeningSystem bundles a preset of options.
 */
using System;

namespace Rotor
{
    [Flags]
    public enum SpecialSystemMode
    {
        Usual = 0,
        ImportLisTasks = 0x0001,
        SendToLisRejectedResults = 0x0002,
        SendToLisOldResults = 0x0004,
        SendToLisDeletedOrders = 0x0008,
        DoNotRecreateDeviceTaskDealingWithRepeat = 0x0010,
        IsExternalRepeat = 0x0020,
        IsExternalAplificationRepeat = IsExternalRepeat | 0x0040,
        IsExternalSelectionRepeat = IsExternalRepeat | 0x0080,
        SendToLisLogs = 0x0100,
        /// <summary>
        /// Evaluates to 0x01B7; it leaves out SendToLisDeletedOrders and the amplification repeat
        /// bit.
        /// </summary>
        ScreeningSystem = ImportLisTasks | SendToLisRejectedResults | SendToLisOldResults | SendToLisLogs | DoNotRecreateDeviceTaskDealingWithRepeat | IsExternalSelectionRepeat,
    }
}
