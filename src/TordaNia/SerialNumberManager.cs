/*
 * Keeps a process-wide record of allocated serial numbers in one static multi-dictionary that maps
 * each number to itself. Because duplicate values are allowed, the same number can be allocated
 * more than once and counted. Callers scan for the first free number, allocate and free numbers,
 * and query allocations, and Clear empties the whole record.
 */
using System;
using System.Collections.Generic;
using Wintellect.PowerCollections;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
        public static class SerialNumberManager
        {
            public static void Clear()
            {
                snDictionary.Clear();
            }

            /// <summary>
            /// Returns the next serial number that is available and not yet allocated.  If allocate is true, the returned 
            /// serial number is allocated before being returned.  If no new serial numbers are available, 0 is returned (and
            /// allocate is ignored).
            /// </summary>
            /// <param name="startingSerialNumber"></param>
            /// <param name="allocate"></param>
            /// <returns></returns>
            public static UInt40 GetNextAvailableSerialNumber(UInt40 startingSerialNumber, UInt40 maxValue, bool allocate = false)
            {
                UInt40 serialNumber = 0;
                UInt40 startingNumber = Math.Max((UInt40)1, startingSerialNumber);

                for (UInt40 num = startingNumber; ((num <= maxValue) && (num != 0)); num++)
                {
                    if (!snDictionary.ContainsKey(num))
                    {
                        serialNumber = num;
                        if (allocate)
                        {
                            AllocateSerialNumber(num);
                        }
                        break;
                    }
                }
                return serialNumber;
            }

            /// <summary>
            /// Adds the number again even if it is already present, which raises the count from
            /// AllocationsWithSerialNumber.
            /// </summary>
            public static void AllocateSerialNumber(UInt40 serialNumber)
            {
                snDictionary.Add(serialNumber, serialNumber);
            }

            public static void FreeSerialNumber(UInt40 serialNumber)
            {
                snDictionary.Remove(serialNumber, serialNumber);
            }

            public static bool SerialNumberIsAllocated(UInt40 serialNumber)
            {
                return snDictionary.ContainsKey(serialNumber);
            }

            /// <summary>
            /// Returns 0 for a number that was never allocated, or that has been fully freed.
            /// </summary>
            public static int AllocationsWithSerialNumber(UInt40 serialNumber)
            {
                int count = 0;
                if (snDictionary.ContainsKey(serialNumber))
                {
                    count = snDictionary[serialNumber].Count;
                }
                return count;
            }

            /// <summary>
            /// The true argument lets the same key hold duplicate values, so repeated allocations
            /// of one number are kept as separate entries.
            /// </summary>
            private readonly static MultiDictionary<UInt40, UInt40> snDictionary = new MultiDictionary<UInt40, UInt40>(true);
        }
}
