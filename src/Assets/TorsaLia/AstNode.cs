/*
 * Syntax tree nodes carry an op, a result type and either a literal or up to three children in
 * sub, and the static factories decide which fields each kind of node fills. The type check and
 * the const-folding pass change nodes in place, so a node shared between parents changes for all
 * of them.
 */
using System;

namespace TorsaLia {
// a node of the syntax tree the Parser builds and the Compiler walks
public class AstNode {
	public Op op;
	public ValueType resultType;
	/// <summary>
	/// Children in lhs, rhs, cond order; null for constants, symbol references and Simple nodes,
	/// which is why Optimize tests it before recursing.
	/// </summary>
	public AstNode[] sub;

	// literal values
	public string s;
	public int i;
	public float f;
	public bool b;

	// operands: lhs and rhs of unary/binary nodes, cond of ternary nodes
	public AstNode lhs { get { return sub[0]; } }
	public AstNode rhs { get { return sub[1]; } }
	public AstNode cond { get { return sub[2]; } }

	public AstNode() {
	}

	// factories
	////

	public static AstNode Simple(Op op) {
		return new AstNode { op = op };
	}

	public static AstNode Bool(bool value) {
		return new AstNode { op = Op.AST_CONST, resultType = ValueType.Bool, b = value };
	}

	public static AstNode Int(int value) {
		return new AstNode { op = Op.AST_CONST, resultType = ValueType.Int, i = value };
	}

	public static AstNode Float(float value) {
		return new AstNode { op = Op.AST_CONST, resultType = ValueType.Float, f = value };
	}

	public static AstNode String(string value) {
		return new AstNode { op = Op.AST_CONST, resultType = ValueType.String, s = value };
	}

	public static AstNode SymbolRef(ValueType type, string name) {
		return new AstNode { op = Op.AST_SYMBOL, resultType = type, s = name };
	}

	public static AstNode Unary(ValueType resultType, Op op, AstNode operand) {
		return new AstNode { op = op, resultType = resultType, sub = new AstNode[] { operand } };
	}

	public static AstNode Binary(ValueType resultType, Op op, AstNode lhs, AstNode rhs) {
		return new AstNode { op = op, resultType = resultType, sub = new AstNode[] { lhs, rhs } };
	}

	public static AstNode Ternary(ValueType resultType, Op op, AstNode cond, AstNode lhs, AstNode rhs) {
		// cond goes last so that lhs and rhs keep indexes 0 and 1, the same as in a binary node.
		return new AstNode { op = op, resultType = resultType, sub = new AstNode[] { lhs, rhs, cond } };
	}

	// checks
	////

	public void ExpectResult(ValueType type) {
		if(resultType != type) {
			throw new Exception(string.Format("TypeError: Expected an expression of type {0}, got {1}.", type, resultType));
		}
	}

	// replaces the references to 'const' symbols by their value
	public void Optimize(Scope scope) {
		Symbol symbol;
		// Only the literal fields are copied from the constant's node, so a symbol bound to 3
		// becomes an AST_CONST Int node with i = 3; symbols missing from the scope or not marked
		// const stay references.
		if(op == Op.AST_SYMBOL && scope.symbols.TryGetValue(s, out symbol) && symbol.isConst) {
			op = symbol.ast.op;
			resultType = symbol.ast.resultType;
			s = symbol.ast.s;
			i = symbol.ast.i;
			f = symbol.ast.f;
			b = symbol.ast.b;
		}
		else if(sub != null) {
			foreach(AstNode node in sub) {
				if(node != null) {
					node.Optimize(scope);
				}
			}
		}
	}
}
}
