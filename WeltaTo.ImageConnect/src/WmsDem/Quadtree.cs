using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace WeltaTo.ImageConnect.WmsDem
{
    public static class Quadtree
    {
        public static string IntegerToQuadKey(UInt64 value)
        {
            if(value == 0) {
                return "0";
            }
        
            var buffer = new char[32];
            int i = 0;
            while(value > 0) {
                var digit = (int)(value & 3);
                var c = Convert.ToChar(48 + digit);
                buffer[i] = c;
                i++;
                // Shift value right by two bits
                value = value >> 2;
            }
            Array.Reverse(buffer, 0, i);
            return new string(buffer, 0, i);
        }
    }

    // This class implements a quadtree whose keys are strings containing '0'-'3'.
    // The values may be any class.
    // A value may be null at the root of the quadtree.
    public class Quadtree<T> : IEnumerable<KeyValuePair<string, T>> where T : class
    {
        T value;
        string quadkey;

        // Only 0-3 keys are currently allowed.
        Quadtree<T>[] children;

        public Quadtree()
        {
            this.quadkey = "";
        }

        public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
        {
            // Note that this enumerator does not handle modifications to a Quadree (e.g. Delete() or Add())
            // properly.
        
            var stack = new Stack<Quadtree<T>>();
            var qks = new Stack<string>();
            stack.Push(this);
            qks.Push("");
            while(stack.Count > 0) {
                var qt = stack.Pop();
                var qk = qks.Pop();
                if (qt.value != null) {
                    yield return new KeyValuePair<string, T>(qk, qt.value);
                }
                if(qt.children != null) {
                    for(int i=3; i>=0; i--) {
                        if (qt.children[i] != null) {
                            stack.Push(qt.children[i]);
                            qks.Push(qk + i.ToString());
                        }
                    }
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        // Add a mapping (quadkey, value) to quadtree.
        // Neither quadkey nor value may be null.
        // Returns true if quadkey was previously mapped to a value and false otherwise.
        public bool Add(string quadkey, T value)
        {
            return Quadtree<T>.Add(this, quadkey, value);
        }
        
        static bool Add(Quadtree<T> qt, string quadkey, T value)
        {
            if(quadkey == null) {
                throw new ArgumentNullException("quadkey");
            }
            if(value == null) {
                throw new ArgumentNullException("value");
            }

            var qkbuilder = new StringBuilder(quadkey.Length);
            // Walk the tree down to the node for the quadkey, creating nodes as necessary.
            foreach (char c in quadkey)
            {
                qkbuilder.Append(c);
                int i = c - '0';
                if(i < 0 || i > 3) {
                    throw new ArgumentOutOfRangeException("Quadkey has invalid digit:  " + quadkey);
                }
                if(qt.children == null) {
                    qt.children = new Quadtree<T>[4];
                }
                Quadtree<T> child = qt.children[i];
                if(child == null) {
                    child = qt.children[i] = new Quadtree<T>();
                    child.quadkey = qkbuilder.ToString();
                }
                qt = child;
            }
            bool oldValueFound = qt.value != null;
            // Attach the value to the node we are currently at
            qt.value = value;
            // Specifying quadkey allows inorder traversal to return quadkeys with each value
            qt.quadkey = quadkey;
            return oldValueFound;
        }

        // Get the value associated the quadkey in the quadtree.
        public T Get(string quadkey)
        {
            return Quadtree<T>.Get(this, quadkey);
        }
        
        static T Get(Quadtree<T> qt, string quadkey)
        {
            if(quadkey == null) {
                throw new ArgumentNullException("quadkey");
            }
        
            // Walk the tree down to the node for the quadkey.
            foreach (char c in quadkey)
            {
                int i = c - '0';
                if(i < 0 || i > 3) {
                    throw new ArgumentOutOfRangeException("Quadkey has invalid digit:  " + quadkey);
                }
                if(qt.children == null) {
                    return default(T);
                }
                qt = qt.children[i];
                if(qt == null) {
                    return default(T);
                }
            }
            return qt.value;
        }

        public bool Delete(string quadkey)
        {
            return Quadtree<T>.Delete(this, quadkey);
        }

        // Delete quadkey from quadtree
        // Returns true if quadkey was found and false otherwise
        static bool Delete(Quadtree<T> qt, string quadkey)
        {
            var stack = new Stack<Quadtree<T>>();
            // Walk the tree down to the node for the quadkey, remembering the path.
            foreach (char c in quadkey)
            {
                int i = c - '0';
                if(i < 0 || i > 3) {
                    throw new ArgumentOutOfRangeException("Quadkey has invalid digit:  " + quadkey);
                }
                stack.Push(qt);
                if(qt.children == null) {
                    return false;
                }
                qt = qt.children[i];
                if(qt == null) {
                    return false;
                }
            }
            if(qt.value == null) {
                return false;
            }

            // Clear value node
            qt.value = default(T);

            // Clean up stale nodes.
            while(stack.Count > 0) {
                qt = stack.Pop();

                // If child is has a null value and has no children,
                // set it to null in this.  If this has children, free
                // this.children.
                if(qt.children != null) {
                    for(int i=0; i<4; i++) {
                        var child = qt.children[i];
                        if(child != null && child.value == null && child.children == null) {
                            qt.children[i] = null;
                        }
                    }
                    if(qt.children.All(child => child == null)) {
                        qt.children = null;
                    }
                }
            }
            return true;
        }

        // Get the deepest value whose key is a prefix of the specified quadkey.
        public KeyValuePair<string, T> GetDeepestPrefixOf(string quadkey)
        {
            return Quadtree<T>.GetDeepestPrefixOf(this, quadkey);
        }

        static KeyValuePair<string, T> GetDeepestPrefixOf(Quadtree<T> qt, string quadkey)
        {
            if (qt == null) {
                throw new ArgumentNullException("qt");
            }
            if(quadkey == null) {
                throw new ArgumentNullException("quadkey");
            }

            Quadtree<T> result = null;
            if(qt.value != null) {
                result = qt;
            }
            foreach (char c in quadkey)
            {
                if(qt.children == null) {
                    break;
                }
                int i = c - '0';
                if(i < 0 || i > 3) {
                    throw new ArgumentOutOfRangeException("Quadkey has invalid digit:  " + quadkey);
                }
                Quadtree<T> child = qt.children[i];
                if(child == null) {
                    break;
                }
                qt = child;
                if(qt.value != null) {
                    result = qt;
                }
            }
            if(result != null) {
                return new KeyValuePair<string, T>(result.quadkey, result.value);
            }
            return new KeyValuePair<string, T>(null, default(T));
        }
    
        public int CountNodes()
        {
            int n = 1;
            if (this.children != null) {
                for(int i=0; i<4; i++) {
                    if(this.children[i] != null) {
                        n += this.children[i].CountNodes();
                    }
                }
            }
            return n;
        }
        
        public int CountValues()
        {
            int n = (this.value == null) ? 0 : 1;
            if (this.children != null) {
                for(int i=0; i<4; i++) {
                    if(this.children[i] != null) {
                        n += this.children[i].CountValues();
                    }
                }
            }
            return n;
        }

        public bool IsValid(TextWriter writer)
        {
            bool error = false;
            if (this.children != null) {
                if(this.children.All(child => child == null)) {
                    writer.WriteLine("Top node has all null children");
                    error = true;
                }
                for(int i=0; i<4; i++) {
                    if(this.children[i] != null) {
                        error |= this.children[i].ValidateNode(writer, i.ToString());
                    }
                }
            }
            return !error;
        }

        bool ValidateNode(TextWriter writer, string quadkey)
        {
            // Returns true if there was an error
            bool error = false;
            if (this.value == null && this.children == null) {
                writer.WriteLine("Node " + quadkey + " has null value and null children");
                error = true;
            }
            if (this.children != null) {
                if(this.children.All(child => child == null)) {
                    writer.WriteLine("Node " + quadkey + " has all null children");
                    error = true;
                }
                for(int i=0; i<4; i++) {
                    if(this.children[i] != null) {
                        error |= this.children[i].ValidateNode(writer, quadkey + i.ToString());
                    }
                }
            }
            return error;
        }
        
        public void Print(TextWriter writer)
        {
            Print(writer, 0);
        }
        
        void Print(TextWriter writer, int indent)
        {
            var indentString = new string(' ', indent);
            writer.WriteLine(indentString + "Value:  " + this.value);
            if (this.children != null) {
                for(int i=0; i<4; i++) {
                    writer.WriteLine(indentString + i + ":");
                    if(this.children[i] != null) {
                        this.children[i].Print(writer, indent + 4);
                    }
                }
            }
        }
    }
}
