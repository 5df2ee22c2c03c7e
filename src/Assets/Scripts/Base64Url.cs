/*
 * Turns bytes into URL-safe Base64 by swapping '+' for '-' and '/' for '_' and then stripping
 * trailing '=' padding.
 */
using UnityEngine;
using System;

public static class Base64Url {

	public static string Encode(byte[] data)
	{
		string base64String = Convert.ToBase64String(data);
		string base64urlString = base64String.Replace('+', '-').Replace('/', '_');
		// Two bytes encode as four characters ending in '=', which leaves three characters.
		int end = base64urlString.Length;
		while (end > 0 && base64urlString[end - 1] == '=') end--;
		
		// base64string = base64string - padding
		base64urlString = base64urlString.Substring(0, end);
		return base64urlString;
	}
	
}
