using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WeltaTo.ImageConnect.WmsDem {
    // This class caches values of class V, expirying least recently used values.
    // Keys for the cache are strings.

    public class LRUCache<V>
    {
        private int capacity;
        private LinkedList<LRUCacheItem<V>> lruList = new LinkedList<LRUCacheItem<V>>();
        public Quadtree<LinkedListNode<LRUCacheItem<V>>> QuadTree { get; private set; }

        public LRUCache(int capacity)
        {
            this.capacity = capacity;
            this.QuadTree = new Quadtree<LinkedListNode<LRUCacheItem<V>>>();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public V Get(string key)
        {
            var nodeInList = this.QuadTree.Get(key);
            if(nodeInList != null) {
                var result = nodeInList.Value.value;
                lruList.Remove(nodeInList);
                lruList.AddLast(nodeInList);
                return result;
            }
            return default(V);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public V GetDeepestPrefixOf(string key)
        {
            var kvp = this.QuadTree.GetDeepestPrefixOf(key);
            var nodeInList = kvp.Value;
            if(nodeInList != null) {
                var result = nodeInList.Value.value;
                lruList.Remove(nodeInList);
                lruList.AddLast(nodeInList);
                return result;
            }
            return default(V);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Add (string key, V val)
        {
            // A key already cached gives up its old node, which would otherwise be counted and evicted with the new one
            var oldNode = this.QuadTree.Get(key);
            if(oldNode != null) {
                lruList.Remove(oldNode);
            }
            if(lruList.Count >= this.capacity) {
                RemoveOldest();
            }
            // Create and add a node and an item to the list
            var item = new LRUCacheItem<V>(key, val);
            var node = new LinkedListNode<LRUCacheItem<V>>(item);
            lruList.AddLast(node);

            // Add the key and value to the quadtree.  Specify node, which includes
            // the key and a reference to the cache item.  This allows the quadtree to
            // walk the tree by keys.
            QuadTree.Add(key, node);
        }
    
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int Count()
        {
            return this.lruList.Count;
        }

        void RemoveOldest()
        {
            var node = lruList.First;
            lruList.RemoveFirst();
            QuadTree.Delete(node.Value.key);
        }
    }

    public class LRUCacheItem<V>
    {
        public string key;
        public V value;

        public LRUCacheItem(string k, V v)
        {
            key = k;
            value = v;
        }
    }
}
