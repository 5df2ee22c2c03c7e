/*
 * Holds the names declared in one function body, the local slot counts per type and the local
 * functions declared there, which the compiler walks by index.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia {
public class Scope {
	public Dictionary<string, Symbol> symbols = new Dictionary<string, Symbol>();
	public int[] localCounts = new int[(int) ValueType.Count - 1];
	public List<Function> functions = new List<Function>();
	public List<Scope> functionScopes = new List<Scope>();
	public List<AstNode> functionAsts = new List<AstNode>();
	
	public Scope() {
	}
	
	public Symbol NewSymbol(ValueType type, string name, AstNode constAst = null) {
		if (symbols.ContainsKey(name))
		{
			throw new Exception(string.Format("A variable named '{0}' already exists in this scope.", name));
		}
		Symbol symbol = new Symbol();
		symbol.name = name;
		symbol.type = type;
		symbol.isConst = constAst != null;
		// Constants take no slot; otherwise the type's counter is post-incremented, so two Int
		// locals get 0 and 1.
		symbol.index = symbol.isConst ? -1 : localCounts[(int) type - 1]++;
		symbol.ast = constAst;
		symbols.Add(name, symbol);
		return symbol;
	}
	
	public Symbol NewFunction(Function func, Scope scope, AstNode ast) {
		// The three lists stay aligned by index; a duplicate name throws from Dictionary.Add.
		functions.Add(func);
		functionScopes.Add(scope);
		functionAsts.Add(ast);
		Symbol symbol = new Symbol();
		symbol.name = func.name;
		symbol.index = -1;
		symbol.type = func.resultType;
		symbol.func = func;
		symbols.Add(symbol.name, symbol);
		return symbol;
	}
}
}
