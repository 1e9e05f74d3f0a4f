/*
 * Packs nBits flag bits per cell into uint words. Each row y takes nBits * World.RegionCount
 * words, and cell x owns bits x*nBits through x*nBits + nBits − 1 of its row. The single-index
 * overloads split an index into x = index % World.Size and y = index / World.Size. Reads outside
 * the array return false, and writes outside it are ignored.
 */
using System.Runtime.CompilerServices;
using ProjectAutomata;

[System.Serializable]
public class NBitDataMap
{
    public readonly int nBits;

    public uint[] data;

    public NBitDataMap(int nBits)
    {
        this.nBits = nBits;
        data = new uint[World.RegionCount * nBits * World.Size];
    }

    public void Init()
    {
    }

    public void Clear()
    {
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Get(int index, int bitNum)
    {
        return Get(index % World.Size, (index / World.Size), bitNum);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Get(int x, int y, int bitNum)
    {
        // With nBits=2, x=20 and bitNum=1 give bit 41, which is bit 9 of word 1 in the row. bitNum
        // should stay below nBits, or it reaches into the next cell's bits.
        var startIndexBits = x * nBits + bitNum;
        var index = (startIndexBits) / 32 + y * nBits * World.RegionCount;
        if (index < 0 || index >= data.Length)
            return false;
        return (data[index] & ((1 << (startIndexBits % 32)))) != 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Set(int index, int bitNum, bool value)
    {
        Set(index % World.Size, (index / World.Size), bitNum, value);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Set(int x, int y, int bitNum, bool value)
    {
        var index = (x * nBits + bitNum) / 32 + y * nBits * World.RegionCount;
        if (index < 0 || index >= data.Length)
            return;
        
        if (value)
        {
            data[index] |= (uint)1 << ((x * nBits + bitNum) % 32);
        }
        else
        {
            data[index] &= ~((uint)1 << ((x * nBits + bitNum) % 32));
        }
    }
}
