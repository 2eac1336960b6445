/*
 * Two plain structs: a handle paired with a byte, and an Antecedent/Dependent string pair.
 */
using System;

namespace VibrationManage.Services
{
    public struct UHANDLE
    {
        public IntPtr hdl;
        public byte u;
    };

    public struct USBControllerDevice
    {
        public string Antecedent;
        public string Dependent;
    };
}
