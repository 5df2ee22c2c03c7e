using UnityEngine;
using System;

public static class Base64Url {

	public static string Encode(byte[] data)
	{
		string base64String = Convert.ToBase64String(data);
		string base64urlString = base64String.Replace('+', '-').Replace('/', '_');
		int z = base64urlString.Length;
		while (z > 0 && base64urlString[z - 1] == '=') z--;
		
		// base64string = base64string - padding
		base64urlString = base64urlString.Substring(0, z);
		return base64urlString;
	}
	
}
