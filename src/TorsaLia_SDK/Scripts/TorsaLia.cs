/*
 * Defines opcode helpers, typed value storage and a compiled function for a small bytecode VM.
 * Function.Eval builds a fresh `VM` from per-type local counts, runs the function's bytecode with
 * its constants and child functions, and pops the result by its declared type.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia
{
	public static class OpHelper
	{
		/// <summary>
		/// Typed opcode variants must sit consecutively in `ValueType` order from Bool. Bool maps
		/// to baseOp itself, and the type two steps after Bool maps to baseOp+2.
		/// </summary>
		public static Op Op4Type(Op baseOp, ValueType type)
		{
			return (Op)(byte)(((byte)baseOp) + ((int)type - (int)ValueType.Bool));
		}

		public static bool IsConstOp(Op op)
		{
			// Depends on the enum order, where every opcode from TRUE through CONST inclusive
			// counts as a constant.
			return ((byte)op >= (byte)Op.TRUE && (byte)op <= (byte)Op.CONST);
		}

		public static bool IsArgOp(Op op)
		{
			return ((byte)op >= (byte)Op.LDC_0 && (byte)op <= (byte)Op.L_LDC_3)
				|| op == Op.I_U8 || op == Op.IF || op == Op.ELSE || op == Op.CONTINUE  || op == Op.CALL
				|| op == Op.O_NEW || op == Op.A_NEW;
		}

		public static bool IsArg2Op(Op op)
		{
			return op == Op.LONG_IF || op == Op.LONG_JUMP;
		}
	}

	public class ValueSet
	{
		public bool[] b;
		public int[] i;
		public float[] f;
		public string[] s;
		public Dictionary<string, object>[] o;
		public List<object>[] a;
		public object[] v;

		public ValueSet() {}

		/// <summary>
		/// Slot k of sizes holds the count for the ValueType whose value is k+1. A count of zero or
		/// less, or null sizes, leaves that array null.
		/// </summary>
		public ValueSet(int[] sizes)
		{
			if (sizes == null)
				return;

			if (sizes[(int)ValueType.Bool - 1] > 0)
				b = new bool[sizes[(int)ValueType.Bool - 1]];
			if (sizes[(int)ValueType.Int - 1] > 0)
				i = new int[sizes[(int)ValueType.Int - 1]];
			if (sizes[(int)ValueType.Float - 1] > 0)
				f = new float[sizes[(int)ValueType.Float - 1]];
			if (sizes[(int)ValueType.String - 1] > 0)
				s = new string[sizes[(int)ValueType.String - 1]];
			if (sizes[(int)ValueType.Object - 1] > 0)
				o = new Dictionary<string, object>[sizes[(int)ValueType.Object - 1]];
			if (sizes[(int)ValueType.Array - 1] > 0)
				a = new List<object>[sizes[(int)ValueType.Array - 1]];
			if (sizes[(int)ValueType.Var - 1] > 0)
				v = new object[sizes[(int)ValueType.Var - 1]];
		}
	}

	#region EXECUTABLE

	public class Function
	{
		public string name;
		public ValueType resultType;
		public ValueType[] arguments;
		public Action<Function, VM> execute;
		public Function[] functions;
		public ValueSet consts;
		public byte[] op;
		public int[] localCounts;

		public Function() {}

		public T Eval<T>()
		{
			// Each call uses a new VM, so no stack or locals carry over between evaluations.
			var vm = new VM(localCounts);
			vm.Execute(op, consts, functions);
			return vm.StackPopAs<T>(resultType);
		}

		public void Eval()
		{
			var vm = new VM(localCounts);
			vm.Execute(op, consts, functions);
			vm.StackPop(resultType);
		}
	}

	#endregion
}
