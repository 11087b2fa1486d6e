/*
 * A character trie: each node maps one char to a child node, and a key is a char array walked one
 * character per level, with index as the current depth. Add creates missing nodes on the way down
 * and marks the final node with ContainsData. The extension methods walk the same path read-only:
 * Exists and Find test for an exact key, and StartsWith reports every stored item under a prefix.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Collections
{
    public static class LazyPrefixTreeExtensions
    {
        /// <summary>
        /// A node that only lies on the path of a longer key returns false, because ContainsData is
        /// set only where an added key ended.
        /// </summary>
        public static bool Exists<T>(this LazyPrefixTreeNode<T> node, char[] keys, int index = 0)
        {
            if(index == keys.Length)
            {
                return node.ContainsData;
            }
            else
            {
                var key = keys[index];
                if (!node.Children.ContainsKey(key)) return false;
                return node.Children[key].Exists(keys, index + 1);
            }
        }

        /// <summary>
        /// itemAction runs at most once, and only when the full key was stored; the return value
        /// tells whether it ran.
        /// </summary>
        public static bool Find<T>(this LazyPrefixTreeNode<T> node, char[] keys, Action<T> itemAction, int index = 0)
        {
            if(index == keys.Length)
            {
                if(node.ContainsData)
                {
                    itemAction(node.Data);
                    return true;
                }
                else
                {
                    return false;
                }   
            }
            else
            {
                var key = keys[index];
                if (!node.Children.ContainsKey(key)) return false;
                return node.Children[key].Find(keys, itemAction, index + 1);
            }
        }


        /// <summary>
        /// Once the prefix node is reached, that node and all its descendants are visited, so an
        /// empty keys array reports every item in the tree and an unknown prefix reports nothing.
        /// </summary>
        public static void StartsWith<T>(this LazyPrefixTreeNode<T> node, char[] keys, Action<T> itemAction, int index = 0)
        {
            if(index == keys.Length)
            {
                ApplyRecursive(node, keys, itemAction, index);
            }
            else
            {
                var key = keys[index];
                if (!node.Children.ContainsKey(key)) return;
                node.Children[key].StartsWith(keys, itemAction, index + 1);
            }
        }

        static void ApplyRecursive<T>(this LazyPrefixTreeNode<T> node, char[] keys, Action<T> itemAction, int index = 0)
        {
            if(node.ContainsData)
            {
                itemAction(node.Data);
            }

            // Children are visited in Dictionary enumeration order, not in key order.
            foreach (var child in node.Children.Values)
            {
                ApplyRecursive(child, keys, itemAction, index + 1);
            }
        }
    }

    /// <summary>
    /// A simple lazy-initialized prefix-tree.
    /// </summary>
    public sealed class LazyPrefixTreeNode<TItem>
    {
        private Dictionary<char, LazyPrefixTreeNode<TItem>> children;

        /// <summary>
        /// Creates a new tree instance.
        /// </summary>
        public LazyPrefixTreeNode()
        {
            children = new Dictionary<char, LazyPrefixTreeNode<TItem>>();
        }

        public TItem Data;
        public bool ContainsData = false;
        public IReadOnlyDictionary<char, LazyPrefixTreeNode<TItem>> Children { get { return children; } }

        /// <summary>
        /// Adding a key that already exists overwrites Data; recursion depth equals the key length.
        /// </summary>
        public void Add(char[] keys, int index, TItem data)
        {
            if (index == keys.Length)
            {
                Data = data;
                ContainsData = true;
            }
            else
            {
                var key = keys[index];
                if (!children.ContainsKey(key))
                {
                    children.Add(key, new LazyPrefixTreeNode<TItem>());
                }

                children[key].Add(keys, index + 1, data);
            }
        }
    }
}
