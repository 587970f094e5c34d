using System;
using System.Collections.Generic;
using System.Collections;

namespace CaldaRex
{
    /// <summary>
    /// Hashtable wrapper whose Set, Get and Delete each take the same lock.
    /// </summary>
    public class cHashTable
    {
        public cHashTable()
        {
            hash = new Hashtable();
        }

        private Hashtable hash;

        /* for thread safety */
        private Object lockThis = new object();

        /// <summary>
        /// If key does not exits then it will add new value but if exits, it will overwrite.
        /// </summary>
        public void Set(object key, object value)
        {
            lock (lockThis)
            {
                if (hash.Contains(key))
                {
                    hash[key] = value;
                }
                else
                {
                    hash.Add(key, value);
                }
            }    
        }

        /// <summary>
        /// Retrieves the value of key parameter. returns null if key does not exists in hashtable
        /// </summary>
        public Object Get(Object key)
        {
            lock (lockThis)
            {
                if (hash.Contains(key))
                {
                    return hash[key];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the inner Hashtable itself; its use after this call is outside the lock.
        /// </summary>
        public Object Get()
        {
            lock (lockThis)
            {
                return hash;
            }
        }


        /// <summary>
        /// remove a name value pair from hashtable
        /// </summary>
        public void Delete(Object key)
        {
            // Removing a missing key does nothing.
            lock (lockThis)
            {
                if (hash.Contains(key))
                {
                    hash.Remove(key);
                }
            }
        }
    }
}
