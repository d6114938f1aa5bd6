// STAND-IN: the native protection check PELLERIX.DLLProtection (a C++ object of 16 bytes) is not
// in this checkout and is not rebuilt. This stand-in keeps its shape as Manager calls it and always
// refuses: nothing here ever marks an object initialised, so Manager.initializeCourseManager throws
// "This is not allowed!" and Manager.Initialized stays false.
using System;
using System.Runtime.InteropServices;

namespace PELLERIX.DLLProtection
{
    public struct DLLProtection
    {
        private long token;
        private long initialised;

        public static unsafe void* @new(ulong size)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
        }

        public static unsafe void delete(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        public static unsafe DLLProtection* initDLLProtection(DLLProtection* memory, long token)
        {
            memory->token = token;
            memory->initialised = 0;
            return memory;
        }

        public static unsafe bool isInitialised(DLLProtection* p)
        {
            return p != null && p->initialised != 0;
        }
    }
}
