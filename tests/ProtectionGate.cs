using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using GARVATRO.CourseManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Test-only: the protection check refuses everything, so the tests of the classes it gates
    /// begin behind it. Open puts an object that reads as initialised into Manager's protection
    /// field by reflection, and gives a fresh Manager.
    /// </summary>
    internal static class ProtectionGate
    {
        public static Manager Open()
        {
            if (!Manager.Initialized)
            {
                IntPtr state = Marshal.AllocHGlobal(16);
                Marshal.WriteInt64(state, 0, 0);
                Marshal.WriteInt64(state, 8, 1);
                DynamicMethod set = new DynamicMethod("setProtection", null, new[] { typeof(IntPtr) }, typeof(Manager), true);
                ILGenerator il = set.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Stsfld, typeof(Manager).GetField("protection", BindingFlags.NonPublic | BindingFlags.Static));
                il.Emit(OpCodes.Ret);
                set.Invoke(null, new object[] { state });
            }
            typeof(Manager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Manager.Instance;
        }
    }
}
