/*
 * Encrypts bytes in place by XORing them with a repeating key stream built from the key's bytes
 * and Fibonacci numbers. The key stream's length comes from the sum of the key bytes and is
 * between 32 and 63 bytes. Because it is a plain XOR, running the same call again with the same
 * key restores the input.
 */
using UnityEngine;
using System.Text;

public class Tools
{
	private static long[] fibo = null;
	
	
	private static void initFibo ()
	{
		if (fibo != null)
			return;
		
		// 68 entries cover the largest index used, i + 4 = 66 for a 63-byte stream.
		fibo = new long[68];
		fibo [0] = fibo [1] = 1;
		for (int i = 2; i < 68; i++) {
			fibo [i] = fibo [i - 1] + fibo [i - 2];
		}
	}
	
	public static byte[] sseaEncrypt (string src, string key)
	{
		byte[] ba = Encoding.UTF8.GetBytes (src);
		sseaEncrypt (ba, key);
		return ba;
	}
	
	public static void sseaEncrypt (byte[] src, string key)
	{
		// Null or empty data, or an empty key, leaves the data unchanged.
		if (src == null || src.Length <= 0 || key.Length <= 0)
			return;
		initFibo ();
		byte[] kb = Encoding.ASCII.GetBytes (key);
		long km = 0;
		int kl = kb.Length;
		for (int i = 0; i < kl; i++) {
			km += kb [i];
		}
		// Stream length is the low 6 bits of the byte sum, raised to at least 32: a sum of 100
		// gives 36, a sum of 64 gives 32.
		int ksl = Mathf.Max ((int)(((int)km) & 63), 32);
		byte[] ksa = new byte[ksl];
		for (int i = 0; i < ksl; i++) {
			// Each stream byte adds a Fibonacci number to a key byte picked by another Fibonacci
			// number modulo the key length, keeping the low 8 bits.
			ksa [i] = (byte)((kb [fibo [i + 2] % kl] + (int)fibo [i + 4]) & 0xff);
		}
		for (int i = 0; i < src.Length; i++) {
			src [i] = (byte)(src [i] ^ ksa [i % ksl]);
		}
	}
}
