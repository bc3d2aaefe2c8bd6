/*
 * Holds key/value pairs sorted by key for floor lookups. Add inserts into lists in key order, and
 * Build copies them into the arrays that every lookup reads, so keys added after Build are
 * invisible until Build runs again. GetFloorIndex binary-searches those arrays. Search and the int
 * and float subclasses use that index to return a value, or two neighbouring values plus a
 * fraction for interpolation.
 */
using System;
using System.Collections.Generic;

namespace SollaRio.container
{
    public class BinaryArray<K, T> where K : IComparable
    {
        List<K> mKeyList;
        List<T> mValueList;
        K[] mKeyArray;
        T[] mValueArray;
        /// <summary>
        /// Probe position of the current binary search, kept as a field between steps.
        /// </summary>
        int mCurrIndex;
        int mCurrSize;

        public K[] KeyArray
        {
            get { return mKeyArray; }
        }

        public T[] ValueArray
        {
            get { return mValueArray; }
        }

        public BinaryArray()
        {
            mKeyList = new List<K>();
            mValueList = new List<T>();
        }

        public void Add(K key, T val)
        {
            int pos = 0;
            foreach (K testKey in mKeyList)
            {
                // A new key goes before the first stored key that compares as 1 against it, so
                // equal keys keep insertion order. For example, adding 20 to [10,20,30] gives
                // [10,20,20,30] with the new 20 second.
                if (testKey.CompareTo(key) == 1)
                {
                    break;
                }

                pos++;
            }

            mKeyList.Insert(pos, key);
            mValueList.Insert(pos, val);
        }

        public void Build()
        {
            mKeyArray = mKeyList.ToArray();
            mValueArray = mValueList.ToArray();

            mCurrSize = mKeyArray.Length;
        }

        /// <summary>
        /// Returns the index of the largest key at or below the given key, -1 when empty, and 0 for
        /// keys below the first one. For keys [10,20,30,40] and key 25: the search probes 30, then
        /// 20, narrows to lo=1, hi=2 and returns 1.
        /// </summary>
        public int GetFloorIndex(K key)
        {
            if (mCurrSize == 0)
            {
                return -1;
            }

            // At or above the last key the answer is fixed, so the search only runs inside the range.
            if (key.CompareTo(mKeyArray[mCurrSize - 1]) >= 0)
            {
                return mCurrSize - 1;
            }

            mCurrIndex = mCurrSize / 2;

            int lovalue = 0;
            int hivalue = mCurrSize - 1;

            // Invariant: keys[lo] ≤ key < keys[hi] whenever the key is at or above the first key;
            // the loop stops once the two are adjacent.
            while (hivalue - lovalue > 1)
            {
                int state = key.CompareTo(mKeyArray[mCurrIndex]);

                if (state == -1)
                {
                    hivalue = mCurrIndex;
                    mCurrIndex = hivalue - (hivalue - lovalue) / 2;
                }
                else if (state == 1)
                {
                    lovalue = mCurrIndex;
                    mCurrIndex = lovalue + (hivalue - lovalue) / 2;
                }
                else
                {
                    return mCurrIndex;
                }
            }

            return lovalue;
        }

        public T Search(K key)
        {
            int index = GetFloorIndex(key);

            if (index == -1)
            {
                // With no entries built, the default of T is returned.
                return default(T);
            }

            return mValueArray[index];
        }
    }

    public class BinaryIntArray<T> : BinaryArray<int, T> where T : new()
    {
        public void GetInterpolatorsByKey(int key, out T a, out T b, out float t)
        {
            int keyA = GetFloorIndex(key);
            // keyB is the next index, clamped to the last one. At or past the last key, both
            // indices match, and t is set to 1.
            int keyB = keyA + 1;

            int size = KeyArray.Length;

            if (keyB == size)
            {
                keyB = size - 1;
            }

            a = ValueArray[keyA];
            b = ValueArray[keyB];

            int vA = KeyArray[keyA];
            int vB = KeyArray[keyB];

            if (vA.CompareTo(vB) == 0)
            {
                t = 1.0f;

                return;
            }

            // will be use to interpolate between the key values
            t = (key - vA) / ((float)(vB - vA));
        }

    }

    public class BinaryFloatArray<T> : BinaryArray<float, T> where T : new()
    {
        public void GetInterpolatorsByKey(float key, out T a, out T b, out float t)
        {
            int keyA = GetFloorIndex(key);
            int keyB = keyA + 1;

            int size = KeyArray.Length;

            if (keyB == size)
            {
                keyB = size - 1;
            }

            a = ValueArray[keyA];
            b = ValueArray[keyB];

            float vA = KeyArray[keyA];
            float vB = KeyArray[keyB];

            if (vA.CompareTo(vB) == 0)
            {
                t = 1.0f;

                return;
            }

            // will be use to interpolate between the key values
            t = (key - vA) / (vB - vA);
        }
    }
}
