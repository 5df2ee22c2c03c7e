/*
 * A stack machine: each opcode is one byte, some followed by a one-byte operand, and values live
 * on seven typed stacks, so every op must find its operands on the stack of its own type. Execute
 * loops until the end of the code or a RETURN, and non-commutative binary ops pop the right
 * operand first. A CALL either hands this VM to an imported function or runs a fresh VM with its
 * own stacks and locals, copying the arguments in and the result back. Var values reach the typed
 * stacks only through ConvertTo, and parsed JSON becomes dictionaries, lists and plain values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace TorsaLia
{
	// Runs the byte code the Compiler writes: one stack per value type, the locals in a ValueSet.
	public class VM
	{
		private ValueSet locals;
		private Stack<bool> b = new Stack<bool>();
		private Stack<int> i = new Stack<int>();
		private Stack<float> f = new Stack<float>();
		private Stack<string> s = new Stack<string>();
		/// <summary>
		/// Objects are string-keyed dictionaries and arrays are lists of objects; the v stack holds
		/// boxed values of any type, including null.
		/// </summary>
		private Stack<Dictionary<string, object>> o = new Stack<Dictionary<string, object>>();
		private Stack<List<object>> a = new Stack<List<object>>();
		private Stack<object> v = new Stack<object>();

		public VM(int[] localCounts)
		{
			locals = new ValueSet(localCounts);
		}

		public void Execute(byte[] op, ValueSet consts, Function[] functions)
		{
			int pc = 0;
			while (pc < op.Length)
			{
				Op code = (Op)op[pc++];
				int n;
				float x;
				string str;
				object value;
				switch (code)
				{
					case Op.B_NOT: b.Push(!b.Pop()); break;
					// Both operands are always popped, as & and | do not short-circuit, which
					// keeps the stack balanced.
					case Op.B_AND: b.Push(b.Pop() & b.Pop()); break;
					case Op.B_OR: b.Push(b.Pop() | b.Pop()); break;
					case Op.B_XOR: b.Push(b.Pop() ^ b.Pop()); break;

					case Op.I_MUL: i.Push(i.Pop() * i.Pop()); break;
					// The right operand is popped first: with 7 pushed and then 2, n = 2 and 7 / 2
					// gives 3, truncated; a zero divisor throws DivideByZeroException.
					case Op.I_DIV: n = i.Pop(); i.Push(i.Pop() / n); break;
					case Op.I_ADD: i.Push(i.Pop() + i.Pop()); break;
					case Op.I_SUB: n = i.Pop(); i.Push(i.Pop() - n); break;
					case Op.I_NEG: i.Push(-i.Pop()); break;

					case Op.F_MUL: f.Push(f.Pop() * f.Pop()); break;
					case Op.F_DIV: x = f.Pop(); f.Push(f.Pop() / x); break;
					case Op.F_ADD: f.Push(f.Pop() + f.Pop()); break;
					case Op.F_SUB: x = f.Pop(); f.Push(f.Pop() - x); break;
					case Op.F_NEG: f.Push(-f.Pop()); break;

					case Op.S_ADD: str = s.Pop(); s.Push(s.Pop() + str); break;

					case Op.B_EQ: b.Push(b.Pop() == b.Pop()); break;
					case Op.I_EQ: b.Push(i.Pop() == i.Pop()); break;
					case Op.I_LT: n = i.Pop(); b.Push(i.Pop() < n); break;
					case Op.I_GT: n = i.Pop(); b.Push(i.Pop() > n); break;
					case Op.F_EQ: b.Push(f.Pop() == f.Pop()); break;
					case Op.F_LT: x = f.Pop(); b.Push(f.Pop() < x); break;
					case Op.F_GT: x = f.Pop(); b.Push(f.Pop() > x); break;
					case Op.S_EQ: b.Push(s.Pop() == s.Pop()); break;

					case Op.B_TRUE: b.Push(true); break;
					case Op.B_FALSE: b.Push(false); break;
					case Op.V_NULL: v.Push(null); break;
					// The operand byte itself is the value, so only 0 to 255 fit here; I_CONST
					// reads any int from the constant table.
					case Op.I_U8: i.Push(op[pc++]); break;
					// Constant and local indexes are single bytes, so at most 256 constants and
					// 256 locals of each type can be addressed.
					case Op.I_CONST: i.Push(consts.i[op[pc++]]); break;
					case Op.F_CONST: f.Push(consts.f[op[pc++]]); break;
					case Op.S_CONST: s.Push(consts.s[op[pc++]]); break;

					case Op.CALL:
						Function fn = functions[op[pc++]];
						if (fn.execute != null)
						{
							// an imported function pops its arguments from this VM
							fn.execute(fn, this);
							break;
						}
						// the arguments are the first locals of the callee, numbered per type
						VM callee = new VM(fn.localCounts);
						// Arguments are counted per type, the slot being the type's number less
						// one. Example: arguments (Int, Float, Int) count Int 2 and Float 1;
						// popping from the last, the second Int takes local 1, the Float local 0
						// and the first Int local 0, so each type's arguments fill its first
						// locals in declaration order.
						int[] next = new int[(int)ValueType.Count - 1];
						foreach (ValueType type in fn.arguments)
							next[(int)type - 1]++;
						for (int k = fn.arguments.Length - 1; k >= 0; k--)
							callee.SetLocal(fn.arguments[k], --next[(int)fn.arguments[k] - 1], StackPop(fn.arguments[k]));
						callee.Execute(fn.op, fn.consts, fn.functions);
						// For a void result StackPop returns null and Push has no case for the
						// type, so nothing lands on this VM's stacks.
						Push(fn.resultType, callee.StackPop(fn.resultType));
						break;
					// RETURN ends only this Execute; a callee's result is whatever it left on the
					// stack of its result type.
					case Op.RETURN:
						return;
					// IF and ELSE skip their operand + 1 bytes after it; CONTINUE goes back to the
					// loop condition, whose distance to the CONTINUE op the Compiler writes less 5
					case Op.IF:
						n = op[pc++];
						if (!b.Pop())
							pc += n + 1;
						break;
					case Op.ELSE:
						n = op[pc++];
						pc += n + 1;
						break;
					case Op.CONTINUE:
						n = op[pc++];
						// Example: a CONTINUE at 40 with operand 10 leaves pc at 42 and jumps to
						// 25, 15 bytes before the CONTINUE op.
						pc -= n + 7;
						break;

					case Op.B_LOAD: b.Push(locals.b[op[pc++]]); break;
					case Op.I_LOAD: i.Push(locals.i[op[pc++]]); break;
					case Op.F_LOAD: f.Push(locals.f[op[pc++]]); break;
					case Op.S_LOAD: s.Push(locals.s[op[pc++]]); break;
					case Op.O_LOAD: o.Push(locals.o[op[pc++]]); break;
					case Op.A_LOAD: a.Push(locals.a[op[pc++]]); break;
					case Op.V_LOAD: v.Push(locals.v[op[pc++]]); break;
					case Op.B_STORE: locals.b[op[pc++]] = b.Pop(); break;
					case Op.I_STORE: locals.i[op[pc++]] = i.Pop(); break;
					case Op.F_STORE: locals.f[op[pc++]] = f.Pop(); break;
					case Op.S_STORE: locals.s[op[pc++]] = s.Pop(); break;
					case Op.O_STORE: locals.o[op[pc++]] = o.Pop(); break;
					case Op.A_STORE: locals.a[op[pc++]] = a.Pop(); break;
					case Op.V_STORE: locals.v[op[pc++]] = v.Pop(); break;
					case Op.B_POP: b.Pop(); break;
					case Op.I_POP: i.Pop(); break;
					case Op.F_POP: f.Pop(); break;
					case Op.S_POP: s.Pop(); break;
					case Op.O_POP: o.Pop(); break;
					case Op.A_POP: a.Pop(); break;
					case Op.V_POP: v.Pop(); break;

					case Op.B_TO_V: v.Push(b.Pop()); break;
					case Op.I_TO_V: v.Push(i.Pop()); break;
					case Op.F_TO_V: v.Push(f.Pop()); break;
					case Op.S_TO_V: v.Push(s.Pop()); break;
					case Op.O_TO_V: v.Push(o.Pop()); break;
					case Op.A_TO_V: v.Push(a.Pop()); break;
					case Op.V_TO_B: b.Push((bool)ConvertTo(v.Pop(), ValueType.Bool)); break;
					case Op.V_TO_I: i.Push((int)ConvertTo(v.Pop(), ValueType.Int)); break;
					case Op.V_TO_F: f.Push((float)ConvertTo(v.Pop(), ValueType.Float)); break;
					case Op.V_TO_S: s.Push((string)ConvertTo(v.Pop(), ValueType.String)); break;
					case Op.V_TO_O: o.Push((Dictionary<string, object>)ConvertTo(v.Pop(), ValueType.Object)); break;
					case Op.V_TO_A: a.Push((List<object>)ConvertTo(v.Pop(), ValueType.Array)); break;

					case Op.O_NEW:
						n = op[pc++];
						string[] keys = new string[n];
						object[] values = new object[n];
						// Popping from the last index restores the push order; keys come from the
						// s stack and values from v, so pairs match by position, and a repeated
						// key keeps its last value.
						for (int k = n - 1; k >= 0; k--)
						{
							values[k] = v.Pop();
							keys[k] = s.Pop();
						}
						var obj = new Dictionary<string, object>();
						for (int k = 0; k < n; k++)
							obj[keys[k]] = values[k];
						o.Push(obj);
						break;
					case Op.O_GET:
						str = s.Pop();
						// A missing key gives null rather than an error.
						v.Push(o.Pop().TryGetValue(str, out value) ? value : null);
						break;
					case Op.O_SET:
						value = v.Pop();
						str = s.Pop();
						o.Pop()[str] = value;
						break;
					case Op.A_NEW:
						n = op[pc++];
						object[] items = new object[n];
						for (int k = n - 1; k >= 0; k--)
							items[k] = v.Pop();
						a.Push(new List<object>(items));
						break;
					case Op.A_GET:
						n = i.Pop();
						// An index outside the list throws ArgumentOutOfRangeException.
						v.Push(a.Pop()[n]);
						break;
					case Op.A_SET:
						value = v.Pop();
						n = i.Pop();
						a.Pop()[n] = value;
						break;

					case Op.V_TO_JSON: s.Push(JsonSerializer.Serialize(v.Pop())); break;
					case Op.S_PARSE_JSON:
						// The document is disposed once its tree has been copied into plain
						// values, which outlive it.
						using (JsonDocument doc = JsonDocument.Parse(s.Pop()))
							v.Push(FromJson(doc.RootElement));
						break;

					default:
						throw new Exception("Unsupported op: " + code);
				}
			}
		}

		// pops a value of the given type; a void type pops nothing
		public object StackPop(ValueType type)
		{
			switch (type)
			{
				case ValueType.Bool: return b.Pop();
				case ValueType.Int: return i.Pop();
				case ValueType.Float: return f.Pop();
				case ValueType.String: return s.Pop();
				case ValueType.Object: return o.Pop();
				case ValueType.Array: return a.Pop();
				case ValueType.Var: return v.Pop();
				default: return null;
			}
		}

		// pops a value of the given type converted to T; a void type (a module) pops from T's stack
		public T StackPopAs<T>(ValueType type)
		{
			ValueType asType = typeof(T) == typeof(bool) ? ValueType.Bool
				: typeof(T) == typeof(int) ? ValueType.Int
				: typeof(T) == typeof(float) ? ValueType.Float
				: typeof(T) == typeof(string) ? ValueType.String
				: typeof(T) == typeof(Dictionary<string, object>) ? ValueType.Object
				: typeof(T) == typeof(List<object>) ? ValueType.Array
				: ValueType.Var;
			// Example: StackPopAs<int>(Void) pops the int stack, while StackPopAs<int>(Var) pops v
			// and converts, so "12" becomes 12.
			return (T)ConvertTo(StackPop(type == ValueType.Void ? asType : type), asType);
		}

		private void Push(ValueType type, object value)
		{
			switch (type)
			{
				case ValueType.Bool: b.Push((bool)value); break;
				case ValueType.Int: i.Push((int)value); break;
				case ValueType.Float: f.Push((float)value); break;
				case ValueType.String: s.Push((string)value); break;
				case ValueType.Object: o.Push((Dictionary<string, object>)value); break;
				case ValueType.Array: a.Push((List<object>)value); break;
				case ValueType.Var: v.Push(value); break;
			}
		}

		private void SetLocal(ValueType type, int index, object value)
		{
			switch (type)
			{
				case ValueType.Bool: locals.b[index] = (bool)value; break;
				case ValueType.Int: locals.i[index] = (int)value; break;
				case ValueType.Float: locals.f[index] = (float)value; break;
				case ValueType.String: locals.s[index] = (string)value; break;
				case ValueType.Object: locals.o[index] = (Dictionary<string, object>)value; break;
				case ValueType.Array: locals.a[index] = (List<object>)value; break;
				case ValueType.Var: locals.v[index] = value; break;
			}
		}

		// converts a var value as 'as' does: numbers and their strings between each other,
		// anything plain to a string, null to a string, object or array
		private static object ConvertTo(object value, ValueType type)
		{
			int n;
			float x;
			bool flag;
			switch (type)
			{
				case ValueType.Bool:
					if (value is bool)
						return value;
					// bool.TryParse ignores case, so "True" and "false" both convert.
					if (value is string && bool.TryParse((string)value, out flag))
						return flag;
					break;
				case ValueType.Int:
					if (value is int)
						return value;
					// The cast truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
					if (value is float)
						return (int)(float)value;
					if (value is string && int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
						return n;
					break;
				case ValueType.Float:
					if (value is float)
						return value;
					if (value is int)
						return (float)(int)value;
					if (value is string && float.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
						return x;
					break;
				case ValueType.String:
					if (value == null || value is string)
						return value;
					if (value is bool)
						return (bool)value ? "true" : "false";
					// The invariant culture keeps a dot as the decimal separator, so 1.5 becomes
					// "1.5" on any device.
					if (value is int || value is float)
						return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
					break;
				case ValueType.Object:
					if (value == null || value is Dictionary<string, object>)
						return value;
					break;
				case ValueType.Array:
					if (value == null || value is List<object>)
						return value;
					break;
				default:
					return value;
			}
			// Reached by null asked as Bool, Int or Float, by a string that does not parse, by a
			// bool asked as a number, and by an object or array where a plain value is wanted.
			throw new Exception(string.Format("TypeError: Can't convert '{0}' to {1}.", value, type));
		}

		private static object FromJson(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var obj = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
						obj[p.Name] = FromJson(p.Value);
					return obj;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
						list.Add(FromJson(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					int n;
					// Whole numbers within Int32 stay ints and anything else becomes a float: 3
					// gives 3, 3.5 gives 3.5f and 3000000000 gives a float.
					return e.TryGetInt32(out n) ? (object)n : e.GetSingle();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					// JSON null lands here and becomes null.
					return null;
			}
		}
	}
}
