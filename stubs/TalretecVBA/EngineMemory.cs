// Stand-in for the native TalretecVBA engine's heap: the engine keeps its objects, strings, variants and
// arrays in memory that its 32-bit pointer slots can reach. This reserves one block below 4 GB (x86-64 and
// arm64 Linux, through mmap) and hands out pieces of it; freed pieces are reused by size.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TalretecVBA
{
    public static unsafe class EngineMemory
    {
        const int PROT_READ = 1, PROT_WRITE = 2, MAP_PRIVATE = 2, MAP_ANONYMOUS = 0x20, MAP_32BIT = 0x40, MAP_FIXED_NOREPLACE = 0x100000;
        const long ArenaSize = 64L << 20;

        static byte* s_next, s_end;
        static readonly Dictionary<uint, Stack<IntPtr>> s_free = new Dictionary<uint, Stack<IntPtr>>();
        static readonly object s_lock = new object();

        [DllImport("libc", SetLastError = true)]
        static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

        static void Reserve()
        {
            IntPtr block = new IntPtr(-1);
            // A fixed address that does not replace any mapping, tried upwards from 256 MB; then MAP_32BIT.
            for (long hint = 0x10000000; hint < 0xF0000000L && block == new IntPtr(-1); hint += 0x10000000)
            {
                block = mmap(new IntPtr(hint), new UIntPtr((ulong)ArenaSize), PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, IntPtr.Zero);
                if (block != new IntPtr(-1) && block.ToInt64() != hint)
                    block = new IntPtr(-1);
            }
            if (block == new IntPtr(-1))
                block = mmap(IntPtr.Zero, new UIntPtr((ulong)ArenaSize), PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, IntPtr.Zero);
            if (block == new IntPtr(-1) || (ulong)block.ToInt64() + (ulong)ArenaSize > 0x100000000UL)
                throw new OutOfMemoryException("no memory below 4 GB for the engine");
            s_next = (byte*)block;
            s_end = s_next + ArenaSize;
        }

        /// <summary>Zeroed memory below 4 GB; a 16-byte header before it keeps its size.</summary>
        public static void* Alloc(uint size)
        {
            uint rounded = (size + 15u) & ~15u;
            lock (s_lock)
            {
                byte* block;
                if (s_free.TryGetValue(rounded, out Stack<IntPtr> stack) && stack.Count > 0)
                    block = (byte*)stack.Pop();
                else
                {
                    if (s_next == null)
                        Reserve();
                    if (s_next + rounded + 16 > s_end)
                        return null;
                    block = s_next;
                    s_next += rounded + 16;
                }
                *(uint*)block = rounded;
                for (uint i = 0; i < rounded; i++)
                    block[16 + i] = 0;
                return block + 16;
            }
        }

        public static void Free(void* p)
        {
            if (p == null)
                return;
            byte* block = (byte*)p - 16;
            lock (s_lock)
            {
                uint rounded = *(uint*)block;
                if (!s_free.TryGetValue(rounded, out Stack<IntPtr> stack))
                    s_free[rounded] = stack = new Stack<IntPtr>();
                stack.Push((IntPtr)block);
            }
        }

        /// <summary>A BSTR: its byte length at -4, the characters, a terminating zero.</summary>
        public static ushort* AllocString(string text)
        {
            if (text == null)
                return null;
            fixed (char* chars = text)
                return AllocString((ushort*)chars, (uint)text.Length * 2);
        }

        public static ushort* AllocString(ushort* chars, uint byteLength)
        {
            byte* block = (byte*)Alloc(byteLength + 6);
            if (block == null)
                return null;
            *(uint*)block = byteLength;
            if (chars != null)
                Buffer.MemoryCopy(chars, block + 4, byteLength, byteLength);
            return (ushort*)(block + 4);
        }

        public static void FreeString(ushort* bstr)
        {
            if (bstr != null)
                Free((byte*)bstr - 4);
        }

        public static uint StringByteLength(ushort* bstr)
        {
            return bstr == null ? 0 : *(uint*)((byte*)bstr - 4);
        }
    }
}
