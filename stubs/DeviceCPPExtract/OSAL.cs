// Stand-in: the native helper's OS abstraction layer with its own heap. The real one is native
// code; this one keeps a managed heap of blocks with the same statistics, dump and events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace nDeviceCPPExtract
{
    public class OSAL
    {
        /// <summary>
        /// Size of the native heap in bytes.
        /// </summary>
        private const int HeapSize = 64 * 1024;
        private static readonly byte[] heap = new byte[HeapSize];
        private static readonly SortedDictionary<int, int> blocks = new SortedDictionary<int, int>();
        private static readonly Random random = new Random();
        private static int nextId;

        public static OSAL Instance { get; } = new OSAL();

        public event Action<int> AllocMemoryEvent;
        public event Action<int> FreeMemoryEvent;

        public class MemoryStateInfo
        {
            public ulong Size;
            public ulong Free;
            public string Description;
        }

        public class MemoryBlockInfo
        {
            public long Address;
            public byte[] Data;
        }

        public MemoryStateInfo MemoryState
        {
            get
            {
                lock (heap)
                {
                    ulong used = (ulong)blocks.Values.Sum();
                    return new MemoryStateInfo
                    {
                        Size = HeapSize,
                        Free = HeapSize - used,
                        Description = $"Heap {HeapSize} bytes, {blocks.Count} blocks, {used} bytes used"
                    };
                }
            }
        }

        public MemoryBlockInfo[] MemoryDump
        {
            get
            {
                lock (heap)
                    return blocks.Select(b => new MemoryBlockInfo { Address = b.Key, Data = heap.Skip(b.Key).Take(b.Value).ToArray() }).ToArray();
            }
        }

        /// <summary>
        /// Frees every block and fills the heap with zeros or, when randomize, random bytes.
        /// </summary>
        public void ReinitializeMemory(bool randomize)
        {
            lock (heap)
            {
                blocks.Clear();
                if (randomize)
                    random.NextBytes(heap);
                else
                    Array.Clear(heap, 0, HeapSize);
            }
        }

        /// <summary>
        /// Places data in the first free gap; returns the block's address, its id.
        /// </summary>
        internal int Alloc(byte[] data)
        {
            int address;
            lock (heap)
            {
                address = 0;
                foreach (var block in blocks)
                {
                    if (block.Key - address >= data.Length)
                        break;
                    address = block.Key + block.Value;
                }
                if (address + data.Length > HeapSize)
                    throw new OutOfMemoryException("Native heap is full");
                blocks.Add(address, data.Length);
                Buffer.BlockCopy(data, 0, heap, address, data.Length);
            }
            AllocMemoryEvent?.Invoke(address);
            return address;
        }

        internal void Free(int address)
        {
            lock (heap)
                blocks.Remove(address);
            FreeMemoryEvent?.Invoke(address);
        }
    }
}
