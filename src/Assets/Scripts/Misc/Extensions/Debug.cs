/*
 * Stands in for UnityEngine.Debug: sitting in the global namespace, it is what an unqualified
 * Debug call resolves to in code that imports UnityEngine. Each method has two Conditional
 * attributes, so the compiler keeps a call only where UNITY_EDITOR or DEVELOPMENT_BUILD is defined
 * at the call site. Otherwise it removes the call together with its arguments. Each body is empty,
 * so a kept call also produces nothing.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class Debug
{
	/// <summary>
	/// The two attributes act as an OR, so either symbol keeps the call. In a removed call
	/// Log(Compute()), Compute never runs, so side effects in arguments vanish in release builds.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void Log(object message)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void Log (object message, UnityEngine.Object context)
	{

	}

	/// <summary>
	/// A removed call also skips building the params array.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void LogFormat(string format, params object[] args)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void LogWarning(object message)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void LogWarning(object message, UnityEngine.Object context)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void LogError(object message)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void LogError(object message, UnityEngine.Object context)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void LogErrorFormat(string message, params object[] args)
	{

	}

	/// <summary>
	/// The exception passed here is neither logged nor rethrown, and execution continues after the
	/// call.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void LogException(Exception e)
	{

	}

	/// <summary>
	/// A false condition neither throws nor halts execution.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void Assert(bool condition)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void Assert(bool condition, object message)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void Assert(bool condition, string message, UnityEngine.Object context)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void AssertFormat(bool condition, string format, params object[] args)
	{

	}
			
	/// <summary>
	/// These overloads take the same parameter lists as UnityEngine.Debug's drawing methods, so
	/// calls written for those compile here.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void DrawLine(Vector3 start, Vector3 end)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void DrawLine(Vector3 start, Vector3 end, Color color)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void DrawRay(Vector3 start, Vector3 dir)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void DrawRay(Vector3 start, Vector3 dir, Color color)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
	{

	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("DEVELOPMENT_BUILD")]
	public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
	{

	}
}
