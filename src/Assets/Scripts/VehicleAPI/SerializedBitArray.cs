using System;
using FlexibleNativeTypes;

namespace VehicleAPI.Data
{
    /// <summary>
    /// A plain copy of a NativeBitArray's bits that can be serialized.
    /// </summary>
    [Serializable]
    public class SerializedBitArray
    {
        public bool[] bits;

        public SerializedBitArray(NativeBitArray array)
        {
            bits = new bool[array.Length];
            for (int i = 0; i < bits.Length; i++)
            {
                bits[i] = array[i];
            }
        }
    }
}
