/*
 * Pools instances so they are reused instead of newly allocated. The constructor creates the
 * initial batch and queues each one as free. Get takes an instance from the queue, marks it active
 * and resets it, and Free marks it inactive and puts it back. When the queue runs empty,
 * ReAllocate doubles the array and queues the new instances.
 */
using System;
using System.Collections.Generic;

namespace SollaRio.container
{
    public class CachedInstanceManager<T> where T: ICachedInstance, new()
    {
        Queue<T> mFreeInstances;
        T[] mInstanceArray;

        int mReallocationCount;

        public T[] InstanceArray
        {
            get { return mInstanceArray; }
        }

        public int ReallocationCount
        {
            get { return mReallocationCount; }
        }

        public int FreeInstances
        {
            get { return mFreeInstances.Count; }
        }

        public CachedInstanceManager(int initialInstances)
        {
            mFreeInstances = new Queue<T>(initialInstances);
            mInstanceArray = new T[initialInstances];

            // The loop body is empty; the iterator creates each slot's instance and frees it
            // before incrementing.
            for (
                int i = 0;
                i < initialInstances;
                mInstanceArray[i] = new T(), Free(mInstanceArray[i]), ++i) ;
        }

        public T Get()
        {
            if (mFreeInstances.Count == 0)
            {
                ReAllocate();
            }

            T retObj = mFreeInstances.Dequeue();

            // Active is set before Reset, so Reset runs on an instance already marked active.
            retObj.Active = true;
            retObj.Reset();

            return retObj;
        }

        public void Free(T releasedInstance)
        {
            releasedInstance.Active = false;
            mFreeInstances.Enqueue(releasedInstance);
        }

        void ReAllocate()
        {
            int curlen = mInstanceArray.Length;
            // Growth doubles the size: 4 slots become 8, with four fresh instances queued and
            // ReallocationCount at 1. Existing instances stay in their slots.
            int newlen = curlen * 2;

            T[] newarray = new T[newlen];
            Array.Copy(mInstanceArray, newarray, curlen);

            for (
                int i = curlen;
                i < newlen;
                newarray[i] = new T(), Free(newarray[i]), ++i) ;

            mInstanceArray = newarray;
            mReallocationCount++;
        }
    }
}
