using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System;
using System.Linq;

/// <summary>
/// Validates a google play order.
/// </summary>
internal static class AppKey
{
	private const byte xorSumComp = 2;

    /**
     * RSA key modulus of the store public key
     */
    static byte[] n  = new byte[]{0x00, 0x00, 0x00, 0x00}; // replace with the RSA modulus of the store public key
    static byte[] e = new byte[]{1, 0, 1};

    /// <summary>
    /// Verifies that the signature from a packed purchase was created
    /// by the private key corresponding to the public key.  This method
    /// uses the .NET Framework and is available on Unity.
    /// </summary>
    public static bool Verify (string signedData, string signature)
    {
        // Null or empty input returns false before any RSA work.
        if (string.IsNullOrEmpty(signedData) || string.IsNullOrEmpty(signature)) {
            return false;
        }

        // tally the xor of the modulus bytes for the key check
        byte xorSumModulus = 0;
        foreach (byte b in n) {
            xorSumModulus ^= b;
        }
        // The modulus bytes must XOR to xorSumComp, otherwise verification is refused.
        if (xorSumModulus != xorSumComp) {
            return false;
        }
		/*
		 * 初始化 RSA 密钥
		*/
		RSAParameters paras = new RSAParameters ();
		paras.Modulus = n;					// n 用于公、私钥的模数
		paras.Exponent = e;					// e 用于公钥的指数

		/*
		 * 使用 RSA 验证签名
		 */
		byte[] signedDataByte = Encoding.UTF8.GetBytes (signedData);
        // A malformed base64 signature throws FormatException instead of returning false.
        byte[] signatureByte = Convert.FromBase64String(signature);		// 签名
        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
        rsa.ImportParameters(paras);									// 用上面的参数实例化 RSA 加密算法
		// VerifyData with this provider checks a PKCS#1 v1.5 signature over the SHA-1 hash of the
		// UTF-8 bytes.
		SHA1Managed sha = new SHA1Managed();
        // Verify the data using the signature with the RSA provider
        // parameters n and e and using the SHA1 hash algorithm.
        return ((rsa.VerifyData(signedDataByte, sha, signatureByte))&&(xorSumModulus==xorSumComp));
    }
}
