/*
 * ManagedList is one growing backing list. Allocate adds a block of default slots at the end and
 * returns a ManagedListPointer to it. The pointer addresses the block by offset and capacity,
 * checks each index against the capacity, and tracks its own fill count. Blocks are never freed or
 * reused. The count lives in the struct, so each copy of a pointer counts on its own.
 */
using System;
using System.Collections.Generic;

public class ManagedList<T>
{
    List<T> _lst = new List<T>();

    public void SetIndex(int index, T obj)
    {
        _lst[index] = obj;
    }

    public T GetIndex(int index)
    {
        return _lst[index];
    }

    public ManagedListPointer<T> Allocate(int elements)
    {
        // The new block begins at the current end, so blocks never overlap one another.
        int index = _lst.Count;
        for (int i = 0; i < elements; i++) _lst.Add(default(T));
        return new ManagedListPointer<T>(this, index, elements, 0);
    }
}

public struct ManagedListPointer<T>
{
    public readonly ManagedList<T> list;
    public readonly int index;
    public readonly int capacity;

    public ManagedListPointer(ManagedList<T> list, int index, int capacity, int count)
    {
        this.list = list;
        this.index = index;
        this.capacity = capacity;
        this.count = count;
    }
    /// <summary>
    /// The private setter lets Add and Clear change the count. Calling them on a copy of the struct
    /// leaves the original's count unchanged.
    /// </summary>
    public int count { get; private set; }

    public T this[int index]
    {
        get
        {
            // The check uses capacity, not count, so reading a slot past count returns the default
            // or a value left by an earlier fill.
            if (index >= capacity) throw new ArgumentOutOfRangeException("Index " + index + " is out of bounds!");
            return list.GetIndex(this.index + index);
        }
        set
        {
            if (index >= capacity) throw new ArgumentOutOfRangeException("Index " + index + " is out of bounds!");
            list.SetIndex(this.index + index, value);
        }
    }

    public void CopyFrom(List<T> lst)
    {
        // The count is reset but the slots are kept, and the adds below overwrite them. A source
        // longer than capacity throws once capacity items have been written.
        Clear();
        for (int i = 0; i < lst.Count; i++)
        {
            Add(lst[i]);
        }
    }

    public void Add(T val)
    {
        // Throws once the block is full. Clear resets only the count, so the block can then be
        // filled again.
        if (count >= capacity) throw new System.OutOfMemoryException("Managed list pointer out of memory!");
        this[count] = val;
        count++;
    }

    public void Clear()
    {
        count = 0;
    }

}
