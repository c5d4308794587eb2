/*
 * Writes and reads a masked binary format: SaveStream emits the marker bytes 32 and 19, then a
 * random key XORed with MAGIC_NUMBER, then values XORed with a running key, and LoadStream
 * recovers the key from that header and undoes each mask. The key advances by 3 per short and 7
 * per int, so values must be read with the same methods in the same order they were written.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;

public class IOUtil {

    public IOUtil() {
    }

    private static int MAGIC_NUMBER = 0x1324AF88;

    public class SaveStream {
        private Stream s;
        private int key;

        public SaveStream(Stream s) {
            this.s = s;
            key = (int)UnityEngine.Random.Range(3.054199e+08f, 4.2758787e+09f);
            s.WriteByte(32);
            s.WriteByte(19);
            // XORing these four bytes with MAGIC_NUMBER again gives LoadStream the starting key.
            byte[] key_bytes = BitConverter.GetBytes(key ^ MAGIC_NUMBER);
            s.Write(key_bytes, 0, 4);
        }

        public void writeShort(short n) {
            n = (short)(n ^ key);
            s.WriteByte((byte)(n >> 8));
            s.WriteByte((byte)(n & 0xFF));
            key += 3;
        }

        public void writeInt(int i) {
            byte[] array = BitConverter.GetBytes(i ^ key);
            s.Write(array, 0, 4);
            key += 7;
        }

        public void writeLong(long l) {
            // High half first, as two ints, so a long advances the key by 14.
            writeInt((int)((l >> 32) & 0xFFFFFFFF));
            writeInt((int)(l & 0xFFFFFFFF));
        }

        public void writeFloat(float f) {
            // The float's raw bit pattern goes through writeInt and is masked like an int.
            byte[] fa = BitConverter.GetBytes(f);
            int ia = BitConverter.ToInt32(fa, 0);
            writeInt(ia);
        }

        public void writeVector3(Vector3 v) {
            // Components go out as y, z, x, and readVector3 reads them back in that order.
            writeFloat(v.y);
            writeFloat(v.z);
            writeFloat(v.x);
        }

        public void writeString(string a) {
            if (a == null)
                a = string.Empty;
            byte[] array = Encoding.UTF8.GetBytes(a);
            for (int i = 0; i < array.Length; ++i) {
                // Addition binds tighter than XOR, so byte i is XORed with i plus the length; for
                // a 3-byte string the masks are 3, 4 and 5. The length goes through writeInt and
                // advances the key, but the bytes do not.
                array[i] = (byte)(array[i] ^ i + array.Length);
            }
            writeInt(array.Length);
            s.Write(array, 0, array.Length);
        }

    }

    public class LoadStream {
        private Stream s;
        private int key;
        private byte[] tmpArray;

        public LoadStream(Stream s) {
            this.s = s;
            int m32 = s.ReadByte();
            int m19 = s.ReadByte();
            // A wrong marker is only logged and reading continues.
            if (m32 != 32 || m19 != 19) {
                Core.logError("invalid load stream");
            }
            tmpArray = new byte[8];
            s.Read(tmpArray, 0, 4);
            key = BitConverter.ToInt32(tmpArray, 0) ^ MAGIC_NUMBER;
        }

        public int readInt() {
            s.Read(tmpArray, 0, 4);
            int i = BitConverter.ToInt32(tmpArray, 0);
            i ^= key;
            key += 7;
            return i;
        }

        public short readShort() {
            int i = s.ReadByte();
            int j = s.ReadByte();
            short ret = (short)((i << 8) | (j & 0xFF));
            ret = (short)(ret ^ key);
            key += 3;
            return ret;
        }


        public long readLong() {
            int high = readInt();
            int low = readInt();
            // The 0xFFFFFFFF mask stops the sign bits of low from overwriting high.
            long a = ((long)high) << 32 | (low & 0xFFFFFFFF);
            return a;
        }

        public float readFloat() {
            int i = readInt();
            byte[] array = BitConverter.GetBytes(i);
            return BitConverter.ToSingle(array, 0);
        }

        public Vector3 readVector3() {
            float y = readFloat();
            float z = readFloat();
            float x = readFloat();
            return new Vector3(x, y, z);
        }

        public string readString() {
            int s = readInt();
            byte[] array = new byte[s];
            this.s.Read(array, 0, s);
            for (int i = 0; i < array.Length; ++i) {
                array[i] = (byte)(array[i] ^ i + array.Length);
            }
            return Encoding.UTF8.GetString(array);
        }

    }


}
