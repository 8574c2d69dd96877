// Stand-in for the .NET MeCab binding package that the VR-RS100 service uses (not served here):
// the members TextConvert calls (MeCabTagger.Create, ParseToNodes, MeCabNode.CharType/Feature),
// over Debian's libmecab2 (libmecab.so.2) with its default dictionary from /etc/mecabrc
// (mecab-ipadic-utf8). The analysis is MeCab's own; this file only walks the node list it returns.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace MeCab
{
    public class MeCabNode
    {
        internal MeCabNode(string feature, uint charType)
        {
            Feature = feature;
            CharType = charType;
        }

        /// <summary>Comma-separated features (ipadic: part of speech ... base form, reading, pronunciation).</summary>
        public string Feature { get; }

        /// <summary>Character type of the word (0 for the BOS and EOS nodes).</summary>
        public uint CharType { get; }
    }

    public class MeCabTagger : IDisposable
    {
        private IntPtr _mecab;

        private MeCabTagger(IntPtr mecab)
        {
            _mecab = mecab;
        }

        public static MeCabTagger Create()
        {
            IntPtr mecab = NativeMethods.mecab_new2("");
            if (mecab == IntPtr.Zero)
            {
                throw new InvalidOperationException("MeCab: " + PtrToUtf8(NativeMethods.mecab_strerror(IntPtr.Zero)));
            }
            return new MeCabTagger(mecab);
        }

        /// <summary>All nodes of the best path, BOS and EOS included.</summary>
        public IEnumerable<MeCabNode> ParseToNodes(string text)
        {
            if (_mecab == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(MeCabTagger));
            }
            byte[] utf8 = Encoding.UTF8.GetBytes(text + "\0");
            var nodes = new List<MeCabNode>();
            IntPtr ptr = NativeMethods.mecab_sparse_tonode(_mecab, utf8);
            if (ptr == IntPtr.Zero)
            {
                throw new InvalidOperationException("MeCab: " + PtrToUtf8(NativeMethods.mecab_strerror(_mecab)));
            }
            // The lattice belongs to the tagger and is reused by the next parse, so the fields are
            // copied out now.
            while (ptr != IntPtr.Zero)
            {
                var node = (NativeMethods.mecab_node_t)Marshal.PtrToStructure(ptr, typeof(NativeMethods.mecab_node_t));
                nodes.Add(new MeCabNode(PtrToUtf8(node.feature), node.char_type));
                ptr = node.next;
            }
            return nodes;
        }

        public void Dispose()
        {
            if (_mecab != IntPtr.Zero)
            {
                NativeMethods.mecab_destroy(_mecab);
                _mecab = IntPtr.Zero;
            }
        }

        private static string PtrToUtf8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return string.Empty;
            }
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        private static class NativeMethods
        {
            private const string Lib = "libmecab.so.2";

            // mecab.h (0.996) struct mecab_node_t; C long is 64-bit on Debian's amd64.
            [StructLayout(LayoutKind.Sequential)]
            public struct mecab_node_t
            {
                public IntPtr prev;
                public IntPtr next;
                public IntPtr enext;
                public IntPtr bnext;
                public IntPtr rpath;
                public IntPtr lpath;
                public IntPtr surface;
                public IntPtr feature;
                public uint id;
                public ushort length;
                public ushort rlength;
                public ushort rcAttr;
                public ushort lcAttr;
                public ushort posid;
                public byte char_type;
                public byte stat;
                public byte isbest;
                public float alpha;
                public float beta;
                public float prob;
                public short wcost;
                public IntPtr cost;
            }

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr mecab_new2([MarshalAs(UnmanagedType.LPStr)] string arg);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr mecab_sparse_tonode(IntPtr mecab, byte[] str);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr mecab_strerror(IntPtr mecab);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern void mecab_destroy(IntPtr mecab);
        }
    }
}
