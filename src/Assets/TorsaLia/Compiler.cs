/*
 * Compiles source text into a tree of Function objects holding byte code: FromSource parses, runs
 * the optimize pass over the whole function tree, then compiles it. CompileFunction compiles each
 * scope's local functions before the enclosing one, and gives each function its own Compiler, so
 * the op list and the four constant pools are per function. EmitCode walks the AST recursively,
 * appends opcodes and operands to op, interns literals through the *Const methods, and
 * back-patches forward jump operands once their target is known. FillFunction then copies the
 * lists into the function's arrays.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia {
public class Compiler {
	// opcodes from this value on are not compiled
	private const byte FirstUnsupportedOp = (byte) Op.AST_SYMBOL;

	// for compile-time constant data
	public List<int> iConst;
	public List<float> fConst;
	public List<string> sConst;
	public List<Function> dConst;  // dynamic (local) functions
	/// <summary>
	/// Map each pooled value back to its index in the matching list, so a repeated literal reuses
	/// one slot; dLookup is keyed by function name.
	/// </summary>
	public Dictionary<int, int> iLookup;
	public Dictionary<float, int> fLookup;
	public Dictionary<string, int> sLookup;
	public Dictionary<string, int> dLookup;

	// program opcodes
	public List<byte> op = new List<byte>();

	// operand positions of the 'break'/'continue' jumps in the loop being compiled
	private List<int> breaks;
	/// <summary>
	/// Both are null outside any loop, which is how a top-level break or continue is detected.
	/// </summary>
	private List<int> continues;
	
	public Compiler() {
	}

	// helper functions
	////

	public void AddOp(Op opCode) {
		op.Add((byte) opCode);
	}
	
	/// <summary>
	/// Values outside 0..255 throw rather than wrap, which bounds jump distances, local indexes and
	/// pool offsets per function.
	/// </summary>
	public void AddOpArg(Op opCode, int arg) {
		if(arg < 0 || arg > 255) {
			throw new Exception("'" + opCode.ToString() + "' operand out of range.");
		}
		op.Add((byte) opCode);
		op.Add((byte) arg);
	}

	/// <summary>
	/// Writes the low byte, then the high byte of the 16-bit value: 300 becomes 44 then 1. No range
	/// check is done here.
	/// </summary>
	public void AddOpArg2(Op opCode, int arg) {
		op.Add((byte) opCode);
		op.Add((byte) arg);
		op.Add((byte) ((short) arg >> 8));
	}
	
	// returns the offset pointing to the value in iConst
	public int IntConst(int value) {
		// Pools are created on first use, so a function without int literals leaves iConst null.
		// Interning 1000 twice returns 0 both times; a following 7 gets 1.
		int offset = -1;
		if(iConst == null) {
			iConst = new List<int>();
			iLookup = new Dictionary<int, int>();
		}
		if(!iLookup.TryGetValue(value, out offset)) {
			offset = iConst.Count;
			iLookup.Add(value, offset);
			iConst.Add(value);
		}
		return offset;
	}
	
	// returns the offset pointing to the value in fConst
	public int FloatConst(float value) {
		int offset = -1;
		if(fConst == null) {
			fConst = new List<float>();
			fLookup = new Dictionary<float, int>();
		}
		if(!fLookup.TryGetValue(value, out offset)) {
			offset = fConst.Count;
			fLookup.Add(value, offset);
			fConst.Add(value);
		}
		return offset;
	}
	
	// returns the offset pointing to the value in sConst
	public int StringConst(string value) {
		int offset = -1;
		if(sConst == null) {
			sConst = new List<string>();
			sLookup = new Dictionary<string, int>();
		}
		if(!sLookup.TryGetValue(value, out offset)) {
			offset = sConst.Count;
			sLookup.Add(value, offset);
			sConst.Add(value);
		}
		return offset;
	}
	
	// returns the offset pointing to the value in dConst
	public int FunctionConst(Function func) {
		int offset = -1;
		if(dConst == null) {
			dConst = new List<Function>();
			dLookup = new Dictionary<string, int>();
		}
		// Functions are deduplicated by name, not by reference: a second Function with an already
		// pooled name gets the first one's offset and is not added.
		if(!dLookup.TryGetValue(func.name, out offset)) {
			offset = dConst.Count;
			dLookup.Add(func.name, offset);
			dConst.Add(func);
		}
		return offset;
	}

	// core logic
	////
	
	public void EmitCodePop(Scope scope, AstNode node) {
		// A non-void result is popped with the type-specific POP, so the stack stays balanced
		// between statements.
		EmitCode(scope, node);
		if(node.resultType != ValueType.Void) {
			AddOp(OpHelper.Op4Type(Op.B_POP, node.resultType));
		}
	}
	
	public void EmitCode(Scope scope, AstNode node) {
		if(node.op == Op.AST_SYMBOL) {
			Symbol symbol;
			if(!scope.symbols.TryGetValue(node.s, out symbol)) {
				throw new Exception("Unresolved symbol: '" + node.s + "'");
			}
			// A symbol with index -1, which constants and functions have, is rejected by
			// AddOpArg's operand range check.
			AddOpArg(OpHelper.Op4Type(Op.B_LOAD, symbol.type), symbol.index);
		}
		// block
		else if(node.op == Op.AST_BLOCK) {
			// Every statement but the last is popped, so the block leaves only its last value on
			// the stack; an empty block emits nothing.
			for(int i = 0; i < node.sub.Length; i++) {
				if(i < node.sub.Length - 1) {
					EmitCodePop(scope, node.sub[i]);
				}
				else {
					EmitCode(scope, node.sub[i]);
				}
			}
		}
		// if
		else if(node.op == Op.IF) {
			if(node.cond.resultType != ValueType.Bool) {
				throw new Exception("'if' on a non bool value");
			}
			EmitCode(scope, node.cond);
			AddOpArg(Op.IF, 0);
			// ifPos is the index just past the placeholder operand, and ifPos - 1 is the byte
			// patched below.
			int ifPos = op.Count;
			EmitCodePop(scope, node.lhs);
			if(node.rhs != null) {
				// The ELSE is emitted before elsePos is taken, so the IF jump lands after it, at
				// the start of the else branch.
				AddOpArg(Op.ELSE, 0);
			}
			int elsePos = op.Count;
			// Stored offset is target minus ifPos minus 1: with ifPos 10, a 3-byte body and a
			// 2-byte ELSE, elsePos is 15 and the operand is 4.
			int jumpTo = elsePos - ifPos - 1;
			if(jumpTo < 0 || jumpTo > 255) {
				throw new Exception("'if' case size out of range.");
			}
			op[ifPos - 1] = (byte) jumpTo;
			if(node.rhs != null) {
				EmitCodePop(scope, node.rhs);
				int endPos = op.Count;
				jumpTo = endPos - elsePos - 1;
				if(jumpTo < 0 || jumpTo > 255) {
					throw new Exception("'else' case size out of range.");
				}
				op[elsePos - 1] = (byte) jumpTo;
			}
		}
		else if(node.op == Op.AST_FOR) {
			// sub[0] is the initializer, sub[1] the required condition, sub[2] the step and sub[3]
			// the body. Layout: init, cond, IF, body, step, CONTINUE back to cond.
			if(node.sub[1] == null || node.sub[1].resultType != ValueType.Bool) {
				throw new Exception("'for' condition is a non bool value");
			}
			if(node.sub[0] != null) {
				EmitCodePop(scope, node.sub[0]);
			}
			int condPos = op.Count;
			EmitCode(scope, node.sub[1]);
			AddOpArg(Op.IF, 0);
			int ifPos = op.Count;
			// The enclosing loop's lists are saved so nested loops patch only their own jumps,
			// then restored afterwards (to null at top level).
			List<int> outerBreaks = breaks;
			List<int> outerContinues = continues;
			breaks = new List<int>();
			continues = new List<int>();
			if(node.sub[3] != null) {
				EmitCodePop(scope, node.sub[3]);
			}
			// Continue jumps land here, before the step, so a continue still runs the step and
			// re-tests the condition.
			PatchJumps(continues, op.Count);
			if(node.sub[2] != null) {
				EmitCodePop(scope, node.sub[2]);
			}
			// The operand is computed before the CONTINUE is appended: with condPos 4 and the
			// CONTINUE at 20 it is 11. A back distance over 260 bytes fails the range check.
			AddOpArg(Op.CONTINUE, op.Count - condPos - 5);
			int breakPos = op.Count;
			// A false condition exits to breakPos, the same target the break jumps are patched to.
			int jumpTo = breakPos - ifPos - 1;
			if(jumpTo < 0 || jumpTo > 255) {
				throw new Exception("'for' block size out of range.");
			}
			op[ifPos - 1] = (byte) jumpTo;
			PatchJumps(breaks, breakPos);
			breaks = outerBreaks;
			continues = outerContinues;
		}
		else if(node.op == Op.AST_BREAK || node.op == Op.AST_CONTINUE) {
			if(breaks == null) {
				throw new Exception("'" + (node.op == Op.AST_BREAK ? "break" : "continue") + "' outside of a loop.");
			}
			// This is a forward ELSE jump with a placeholder; the position after its operand is
			// recorded so the loop can patch it later.
			AddOpArg(Op.ELSE, 0);
			(node.op == Op.AST_BREAK ? breaks : continues).Add(op.Count);
		}
		else if(node.op == Op.CALL) {
			// This uses the indexer, so an unknown callee name throws KeyNotFoundException rather
			// than the unresolved-symbol error. Arguments start at sub[1].
			Symbol symbol = scope.symbols[node.lhs.s];
			if(symbol.func == null) {
				throw new Exception("TypeError: '" + symbol.name + "' is not a function.");
			}
			ValueType[] args = symbol.func.arguments;
			if(node.sub.Length != args.Length + 1) {
				throw new Exception("ArgumentError: '" + symbol.name + "' called with wrong number of arguments.");
			}
			for(int i = 0; i < args.Length; i++) {
				EmitCode(scope, node.sub[i + 1]);
				EmitTypeConversion(node.sub[i + 1], args[i]);
			}
			// The operand is the callee's slot in this function's dConst, so at most 256 distinct
			// function names can be called. The node takes the callee's result type.
			AddOpArg(Op.CALL, FunctionConst(symbol.func));
			node.resultType = symbol.func.resultType;
		}
		else if(node.op == Op.AST_AS) {
		 	EmitCode(scope, node.lhs);
			EmitTypeConversion(node.lhs, node.resultType);
		}
		// indexing
		else if(node.op == Op.AST_ELEMENT) {
			EmitElement(scope, node);
			// A string key selects the object accessor; anything else selects the array accessor.
			AddOp(node.rhs.resultType == ValueType.String ? Op.O_GET : Op.A_GET);
		}
		else if((byte) node.op >= FirstUnsupportedOp) {
			throw new Exception("Not yet implemented: " + node.op.ToString());
		}
		else if(node.op == Op.V_STORE) {
			if(node.lhs.op == Op.AST_ELEMENT) {
				// Pushes the collection, then the key, then the value converted to Var.
				EmitElement(scope, node.lhs);
				EmitCode(scope, node.rhs);
				EmitTypeConversion(node.rhs, ValueType.Var);
				AddOp(node.lhs.rhs.resultType == ValueType.String ? Op.O_SET : Op.A_SET);
			}
			else {
				// The value is emitted before the symbol is resolved, then converted to the
				// variable's declared type before the typed store.
				EmitCode(scope, node.rhs);
				Symbol symbol;
				if(!scope.symbols.TryGetValue(node.lhs.s, out symbol)) {
					throw new Exception("Unresolved symbol: '" + node.lhs.s + "'");
				}
				EmitTypeConversion(node.rhs, symbol.type);
				AddOpArg(OpHelper.Op4Type(Op.B_STORE, symbol.type), symbol.index);
			}
		}
		else if(node.op == Op.O_NEW) {
			if(node.sub == null) {
				AddOpArg(Op.O_NEW, 0);
			}
			else {
				// sub alternates key nodes and value nodes, and each key becomes a string
				// constant; {a: 1, b: 2} has four subs and emits O_NEW 2.
				for(int i = 0; i < node.sub.Length; i += 2) {
					AddOpArg(Op.S_CONST, StringConst(node.sub[i].s));
					EmitCode(scope, node.sub[i + 1]);
					EmitTypeConversion(node.sub[i + 1], ValueType.Var);
				}
				AddOpArg(Op.O_NEW, node.sub.Length / 2);
			}
		}
		else if(node.op == Op.A_NEW) {
			if(node.sub == null) {
				AddOpArg(Op.A_NEW, 0);
			}
			else {
				// Elements are pushed in order as Var; the operand is the element count, limited
				// to 255 by AddOpArg.
				for(int i = 0; i < node.sub.Length; i++) {
					EmitCode(scope, node.sub[i]);
					EmitTypeConversion(node.sub[i], ValueType.Var);
				}
				AddOpArg(Op.A_NEW, node.sub.Length);
			}
		}
		else if(node.op != Op.AST_NONE) {
			// A plain operator: operands are emitted left to right, then the op itself. The right
			// operand is emitted only when sub has two entries and rhs is set.
			EmitCode(scope, node.lhs);
			if(node.sub.Length == 2 && node.rhs != null) {
				EmitCode(scope, node.rhs);
			}
			AddOp(node.op);
		}
		else {
			// null values
			switch(node.resultType) {
				// A literal whose type has no case here, such as Void, emits nothing.
				case ValueType.Bool:
					AddOp(node.b ? Op.B_TRUE : Op.B_FALSE);
					break;
				case ValueType.Int:
					// 0..254 are inlined as one byte; 255, negatives and larger values go through
					// the int pool (42 gives I_U8 42, 300 gives I_CONST with its pool offset).
					if(node.i >= 0 && node.i < 255) {
						AddOpArg(Op.I_U8, node.i);
					}
					else {
						AddOpArg(Op.I_CONST, IntConst(node.i));
					}
					break;
				case ValueType.Float:
					AddOpArg(Op.F_CONST, FloatConst(node.f));
					break;
				case ValueType.String:
					AddOpArg(Op.S_CONST, StringConst(node.s));
					break;
				case ValueType.Var:
					AddOp(Op.V_NULL);
					break;
			}
		}
	}
	
	/// <summary>
	/// Every conversion passes through Var: Int to String emits the B_TO_V variant for Int, then
	/// the V_TO_B variant for String. Bool to Var, or Var to Object, emits a single op.
	/// </summary>
	private void EmitTypeConversion(AstNode source, ValueType targetType) {
		ValueType sourceType = source.resultType;
		// equality/void
		if(sourceType == targetType) return;
		if(sourceType == ValueType.Void) {
			throw new Exception("Can't convert a void expression to type " + targetType.ToString());
		}
		if(targetType == ValueType.Void) {
			throw new Exception("Can't convert a non-void expression to void.");
		}
		// sane restrictions
		if((sourceType == ValueType.Object || sourceType == ValueType.Array) && targetType != ValueType.Var
			|| (targetType == ValueType.Object || targetType == ValueType.Array) && sourceType != ValueType.Var) {
			throw new Exception("Can't convert type from " + sourceType.ToString() + " to " + targetType.ToString() + ".");
		}
		// convert
		// needs to be two steps, since we don't have a B_TO_B opcode.
		if(sourceType != ValueType.Var) {
			AddOp(OpHelper.Op4Type(Op.B_TO_V, sourceType));
		}
		if(targetType != ValueType.Var) {
			AddOp(OpHelper.Op4Type(Op.V_TO_B, targetType));
		}
	}

	// points the ELSE jumps whose operands end at the given positions to target
	private void PatchJumps(List<int> jumps, int target) {
		// pos is the index just past a placeholder operand; the byte at pos - 1 receives target -
		// pos - 1, so pos 30 and target 42 give 11.
		foreach(int pos in jumps) {
			int jumpTo = target - pos - 1;
			if(jumpTo < 0 || jumpTo > 255) {
				throw new Exception("'for' block size out of range.");
			}
			op[pos - 1] = (byte) jumpTo;
		}
	}

	/// <summary>
	/// A Var collection is converted to Object for a string key or to Array for an int key; with
	/// any other key type it stays Var without error. A typed Object or Array needs the matching
	/// key type, and any other collection type throws.
	/// </summary>
	private void EmitElement(Scope scope, AstNode node) {
		// lhs is the collection
		EmitCode(scope, node.lhs);
		// rhs is the index
		EmitCode(scope, node.rhs);
		if(node.lhs.resultType == ValueType.Var) {
			if(node.rhs.resultType == ValueType.String) {
				EmitTypeConversion(node.lhs, ValueType.Object);
			}
			else if(node.rhs.resultType == ValueType.Int) {
				EmitTypeConversion(node.lhs, ValueType.Array);
			}
		}
		else if(node.lhs.resultType == ValueType.Object) {
			if(node.rhs.resultType != ValueType.String) {
				throw new Exception("TypeError: An expression of type 'object' can only be indexed with a string.");
			}
		}
		else if(node.lhs.resultType == ValueType.Array) {
			if(node.rhs.resultType != ValueType.Int) {
				throw new Exception("TypeError: An expression of type 'array' can only be indexed with an int.");
			}
		}
		else {
			throw new Exception(
				String.Format("TypeError: Cannot index an expression of type {0} with an expression of type {1}",
				node.lhs.resultType.ToString(), node.rhs.resultType.ToString()));
		}
	}
	
	// called after code generation to convert the member lists to the immutable arrays used inside functions
	private void FillFunction(Function func) {
		// The constant set is created only if some pool has entries, so a function with no
		// literals or local calls keeps consts unset here. Local functions go to func.functions,
		// not consts.
		func.op = op.ToArray();
		if((iConst != null && iConst.Count > 0)
		|| (fConst != null && fConst.Count > 0)
		|| (sConst != null && sConst.Count > 0)
		|| (dConst != null && dConst.Count > 0)) {
			func.consts = new ValueSet();
			if(iConst != null && iConst.Count > 0) {
				func.consts.i = iConst.ToArray();
			}
			if(fConst != null && fConst.Count > 0) {
				func.consts.f = fConst.ToArray();
			}
			if(sConst != null && sConst.Count > 0) {
				func.consts.s = sConst.ToArray();
			}
			if(dConst != null && dConst.Count > 0) {
				func.functions = dConst.ToArray();
			}
		}
	}
	
	/// <summary>
	/// Depth first: every local function with an AST is optimized before the body that declares it.
	/// </summary>
	public static void OptimizeFunction(Function func, Scope scope, AstNode body) {
		if(scope.functions != null) {
			for(int i = 0; i < scope.functions.Count; i++) {
				if(scope.functionAsts[i] != null) {
					OptimizeFunction(scope.functions[i], scope.functionScopes[i], scope.functionAsts[i]);
				}
			}
		}
		body.Optimize(scope);
	}
	
	public static void CompileFunction(Function func, Scope scope, AstNode body) {
		// compile local functions
		if(scope.functions != null) {
			for(int i = 0; i < scope.functions.Count; i++) {
				if(scope.functionAsts[i] != null) {
					CompileFunction(scope.functions[i], scope.functionScopes[i], scope.functionAsts[i]);
				}
			}
		}
		// compile this function
		Compiler compiler = new Compiler();
		// A fresh Compiler per function means its CALL operands index only this function's dConst.
		compiler.EmitCode(scope, body);
		compiler.FillFunction(func);
		func.localCounts = scope.localCounts;
	}
	
	public static Function FromSource(string src) {
		Parser parser = new Parser();
		parser.TokenizeSource(src);
		AstNode fileAst = parser.ParseStatementList();
		Scope scope = parser.scope;
		Function func = new Function();
		// The whole file becomes a void, argument-less function, and optimization covers the
		// entire function tree before any code is emitted.
		func.name = "__module";
		func.resultType = ValueType.Void;
		func.arguments = new ValueType[0];
		func.localCounts = scope.localCounts;
		OptimizeFunction(func, scope, fileAst);
		CompileFunction(func, scope, fileAst);
		return func;
	}
}

// VM compile-time variables
////

public class Symbol {
	public string name;
	public bool isConst;
	public Function func;
	public ValueType type;
	/// <summary>
	/// The slot within its type's bank of locals, or -1 for constants and functions; ast holds a
	/// constant's value tree.
	/// </summary>
	public int index;
	public AstNode ast;
}

}
