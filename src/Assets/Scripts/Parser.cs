/*
 * Turns script source text into a syntax tree for a small typed language. TokenizeSource stores
 * the tokens, and ParseStatementList walks them with the shared cursor tp through the statement
 * parsers and ParseExpression, a precedence-climbing parser that checks operand types as it builds
 * nodes. Declarations go into the shared scope as they are parsed, so a name must be declared
 * before it is used. Errors are raised as exceptions with a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorsaLia {
public class Parser {
    /// <summary>
    /// Binding strength, weakest first. ParseExpression leaves unconsumed any operator whose level
    /// is not above the level it was called with.
    /// </summary>
    public enum Precedence : int {
        None,
        Grouping,
        Assignment,
        Or,
        And,
        Equality,
        Comparison,
        AddSub,
        MulDiv,
        Prefix
    }

    public Scope scope = new Scope();
    /// <summary>
    /// Tokens come from TokenizeSource, and tp indexes the next unconsumed token for every parse
    /// method.
    /// </summary>
    private string[] token;
    private int tp;

    public Parser() {}

    public void TokenizeSource(string source) {
        token = Tokenize(source);
    }

    /// <summary>
    /// Splits text into digit runs with an optional '.' and trailing digits, identifiers that start
    /// with a letter, quoted strings kept with their quotes, the pairs &lt;=, &gt;=, == and !=, and
    /// otherwise single characters; whitespace is dropped. For example, 'x&gt;=10.5' yields x,
    /// &gt;= and 10.5.
    /// </summary>
    public static string[] Tokenize(string statement) {
        List<string> tokens = new List<string>();
        statement = statement.Trim();

        for (int i = 0; i < statement.Length; ) {
            int j = i + 1;
            if (Char.IsDigit(statement, i)) {
                while (j < statement.Length && Char.IsDigit(statement, j)) {
                    j++;
                }
                if (j < statement.Length && statement[j] == '.') {
                    do {
                        j++;
                    } while (j < statement.Length && Char.IsDigit(statement, j));
                }
            } else if (Char.IsLetter(statement, i)) {
                while (j < statement.Length
                       && (Char.IsLetterOrDigit(statement, j)
                           || statement[j] == '_')) {
                    j++;
                }
            } else if (statement[i] == '"') {
                while (j < statement.Length && statement[j] != '"') {
                    j++;
                }
                // Running out of input without a closing quote throws; otherwise j steps past the
                // closing quote, so the token includes both quotes.
                if (j == statement.Length) {
                    throw new System.Exception("mis-matched string quotes");
                }
                ++j;
            } else if (j < statement.Length && statement[j] == '=') {
                foreach (char c in "<>=!") {
                    if (statement[i] == c) {
                        j++;
                        break;
                    }
                }
            }

            string t = statement.Substring(i, j - i);
            tokens.Add(t);
            i = j;
            while (i < statement.Length && Char.IsWhiteSpace(statement, i)) {
                ++i;
            }
        }

        return tokens.ToArray();
    }

    /// <summary>
    /// Consumes one token that must equal expectedToken, and throws if it differs or if the input
    /// has run out.
    /// </summary>
    void Expect(string expectedToken) {
        if (tp >= token.Length || token[tp] != expectedToken) {
            throw new Exception(String.Format("Expected '{0}'", expectedToken));
        }
        tp++;
    }

    /// <summary>
    /// Reads a primary or prefix operand, then loops over suffixes and binary operators. For each
    /// operator it recurses for the right operand at that operator's level, and it stops at any
    /// operator that binds no tighter than pcd. For 'a - b * c', the call for '-' runs at AddSub,
    /// takes in '* c' and would stop at another '-'.
    /// </summary>
    AstNode ParseExpression(Precedence pcd) {
        // read a primary expression
        AstNode node = null;
        if (tp >= token.Length ||
            token[tp] == ")"   ||
            token[tp] == "}"   ||
            token[tp] == ","   ||
            token[tp] == ";") {
            throw new Exception("Unexpected terminator (mismatched braces?)");
        } else if (token[tp] == "(") {
            tp++;
            node = ParseExpression(Precedence.None);
            if (token[tp] != ")") {
                throw new Exception("Mismatched brackets");
            }
            tp++;
        } else if (token[tp][0] == '"') {
            node = AstNode.String(token[tp].Substring(1, token[tp].Length - 2));
            tp++;
        } else if (token[tp] == "{") {
            node = ParseObjectExpression();
        } else if (token[tp] == "[") {
            node = ParseArrayExpression();
        } else if (Char.IsLetter(token[tp][0])) {
            if (token[tp] == "true") {
                node = AstNode.Bool(true);
            } else if (token[tp] == "false") {
                node = AstNode.Bool(false);
            } else if (token[tp] == "null") {
                node = AstNode.Simple(Op.NOP);
                node.resultType = ValueType.Var;
            } else {
                // TryParseIntrinsic leaves tp past its closing ')', so tp is stepped back to
                // cancel the shared tp++ below.
                if (TryParseIntrinsic(out node)) {
                    tp--;
                } else {
                    Symbol symbol;
                    // An identifier must already be in scope, and the node takes the symbol's
                    // declared type, which drives the operator type checks.
                    if (!scope.symbols.TryGetValue(token[tp], out symbol)) {
                        throw new Exception("Reference error: " + token[tp] +
                                            " is not defined");
                    }
                    node = AstNode.SymbolRef(symbol.type, symbol.name);
                }
            }
            tp++;
        } else if (Char.IsDigit(token[tp][0])) {
            // Parsing with the invariant culture keeps '.' as the decimal separator in every
            // locale.
            if (token[tp].Contains(".")) {
                node = AstNode.Float(float.Parse(token[tp], System.Globalization.CultureInfo.InvariantCulture));
            } else {
                node = AstNode.Int(Int32.Parse(token[tp]));
            }
            ++tp;
        } else if (token[tp] == "!") {
            tp++;
            AstNode operand = ParseExpression(Precedence.Prefix);
            if (operand.resultType != ValueType.Bool) {
                throw new Exception("'!' operator used on " + operand.resultType);
            }
            node = AstNode.Unary(ValueType.Bool, Op.B_NOT, operand);
        } else if (token[tp] == "-") {
            tp++;
            AstNode operand = ParseExpression(Precedence.Prefix);
            if (operand.resultType != ValueType.Int &&
                operand.resultType != ValueType.Float) {
                throw new Exception("'-' operator used on " + operand.resultType);
            }
            Op op = (operand.resultType == ValueType.Int) ? Op.I_NEG : Op.F_NEG;
            node = AstNode.Unary(operand.resultType, op, operand);
        } else {
            throw new Exception("Unexpected token: " + token[tp]);
        }

        // read expression suffixes (operators, calls, member accesses)
        while (true) {
            // Closers, commas, semicolons and end of input end the expression and are left for the
            // caller to consume.
            if (tp >= token.Length ||
                token[tp] == ")"   ||
                token[tp] == "}"   ||
                token[tp] == "]"   ||
                token[tp] == ","   ||
                token[tp] == ";") {
                return node;
            }

            Op op = Op.NOP;
            bool notLogic = false;
            Precedence tokenPcd = Precedence.None;
            ValueType resultType = ValueType.Void;
            if (token[tp] == "&") {
                op = Op.B_AND;
                tokenPcd = Precedence.And;
                resultType = ValueType.Bool;
            } else if (token[tp] == "|") {
                op = Op.B_OR;
                tokenPcd = Precedence.Or;
                resultType = ValueType.Bool;
            } else if (token[tp] == "^") {
                op = Op.B_XOR;
                tokenPcd = Precedence.Or;
                resultType = ValueType.Bool;
            } else if (token[tp] == "as") {
                // At Comparison level or above, 'as' is left to an outer, lower-level call. In 'a
                // + b as float', the cast therefore applies to the whole sum.
                if (pcd >= Precedence.Comparison) {
                    break;
                }
                tp++;
                // TryParseType gives 0 for void and -1 for no match, so both are rejected. The
                // index is cast straight to ValueType.
                int type = TryParseType();
                if (type <= 0) {
                    throw new Exception("Bad type for conversion: " + token[tp]);
                }
                tp++;
                var cast = (ValueType) type;
                node = AstNode.Unary(cast, Op.AST_AS, node);
                continue;
            } else if (token[tp].Length == 2 && token[tp][1] == '=') {
                if (token[tp][0] == '=') {
                    op = node.resultType == ValueType.String ? Op.S_EQ :
                        node.resultType == ValueType.Bool   ? Op.B_EQ :
                        node.resultType == ValueType.Int    ? Op.I_EQ :
                        node.resultType == ValueType.Float  ? Op.F_EQ :
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    tokenPcd = Precedence.Equality;
                } else if (token[tp][0] == '!') {
                    op = node.resultType == ValueType.String ? Op.S_EQ :
                        node.resultType == ValueType.Bool   ? Op.B_EQ :
                        node.resultType == ValueType.Int    ? Op.I_EQ :
                        node.resultType == ValueType.Float  ? Op.F_EQ :
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    notLogic = true;
                    tokenPcd = Precedence.Equality;
                } else if (token[tp][0] == '<') {
                    if (node.resultType != ValueType.Int &&
                        node.resultType != ValueType.Float) {
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    }
                    op = node.resultType == ValueType.Int ? Op.I_GT : Op.F_GT;
                    notLogic = true;
                    tokenPcd = Precedence.Comparison;
                } else if (token[tp][0] == '>') {
                    if (node.resultType != ValueType.Int &&
                        node.resultType != ValueType.Float) {
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    }
                    op = node.resultType == ValueType.Int ? Op.I_LT : Op.F_LT;
                    notLogic = true;
                    tokenPcd = Precedence.Comparison;
                } else {
                    throw new Exception("Unexpected token: " + token[tp]);
                }
                resultType = ValueType.Bool;
            } else if (token[tp].Length == 1) {
                // Assignment recurses at once at Assignment level and returns, so 'a = b = c'
                // nests as a = (b = c).
                if (token[tp][0] == '=') {
                    op = Op.V_STORE;
                    tokenPcd = Precedence.Assignment;
                    resultType = ValueType.Void;
                    ++tp; // eat the '='
                    AstNode value = ParseExpression(tokenPcd);
                    return AstNode.Binary(resultType, op, node, value);
                } else if (token[tp][0] == '(') {
                    // Calls, indexing and member access apply to the current node whatever pcd is,
                    // so they bind tighter than any operator.
                    node = ParseCallExpression(node);
                    continue;
                } else if (token[tp][0] == '[') {
                    node = ParseElementExpression(node);
                    continue;
                } else if (token[tp][0] == '.') {
                    node = ParseMemberExpression(node);
                    continue;
                } else if (token[tp][0] == '<') {
                    if (node.resultType != ValueType.Int &&
                        node.resultType != ValueType.Float) {
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    }
                    op = node.resultType == ValueType.Int ? Op.I_LT : Op.F_LT;
                    tokenPcd = Precedence.Comparison;
                    resultType = ValueType.Bool;
                } else if (token[tp][0] == '>') {
                    if (node.resultType != ValueType.Int &&
                        node.resultType != ValueType.Float) {
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    }
                    op = node.resultType == ValueType.Int ? Op.I_GT : Op.F_GT;
                    tokenPcd = Precedence.Comparison;
                    resultType = ValueType.Bool;
                } else if (token[tp][0] == '*') {
                    if (node.resultType != ValueType.Int &&
                        node.resultType != ValueType.Float) {
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    }
                    op = node.resultType == ValueType.Int ? Op.I_MUL : Op.F_MUL;
                    tokenPcd = Precedence.MulDiv;
                    resultType = node.resultType;
                } else if (token[tp][0] == '/') {
                    if (node.resultType != ValueType.Int &&
                        node.resultType != ValueType.Float) {
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    }
                    op = node.resultType == ValueType.Int ? Op.I_DIV : Op.F_DIV;
                    tokenPcd = Precedence.MulDiv;
                    resultType = node.resultType;
                } else if (token[tp][0] == '+') {
                    if (node.resultType != ValueType.Int &&
                        node.resultType != ValueType.Float &&
                        node.resultType != ValueType.String) {
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    }
                    op = node.resultType == ValueType.String ? Op.S_ADD :
                        node.resultType == ValueType.Int ? Op.I_ADD :
                        Op.F_ADD;
                    tokenPcd = Precedence.AddSub;
                    resultType = node.resultType;
                } else if (token[tp][0] == '-') {
                    if (node.resultType != ValueType.Int &&
                        node.resultType != ValueType.Float) {
                        throw new Exception("Bad LHS type for operator: " + token[tp]);
                    }
                    op = node.resultType == ValueType.Int ? Op.I_SUB : Op.F_SUB;
                    tokenPcd = Precedence.AddSub;
                    resultType = node.resultType;
                } else {
                    throw new Exception("Unexpected token: " + token[tp]);
                }
            } else {
                throw new Exception("Unexpected token: " + token[tp]);
            }

            // don't recurse for left-associative grammar
            if (tokenPcd <= pcd) {
                break;
            }

            string opString = token[tp];
            ++tp;
            AstNode right = ParseExpression(tokenPcd);
            // Operand types must match exactly, with no implicit int-to-float conversion, so '1 +
            // 2.0' throws unless 'as' is used.
            if (node.resultType != right.resultType) {
                throw new Exception(String.Format(
                    "Mismatched types to operator: {0} {1} {2}",
                    node.resultType, opString, right.resultType));
            }

            node = AstNode.Binary(resultType, op, node, right);
            if (notLogic) {
                node = AstNode.Unary(ValueType.Bool, Op.B_NOT, node);
            }
        }
        return node;
    }

    /// <summary>
    /// Builds an O_NEW node whose sub alternates key string nodes and value expressions. A key may
    /// be a quoted string or an identifier, and '{}' leaves sub unset.
    /// </summary>
    AstNode ParseObjectExpression() {
        AstNode node = new AstNode();
        node.op = Op.O_NEW;
        node.resultType = ValueType.Object;
        Expect("{");
        if (token[tp] != "}") {
            List<AstNode> list = new List<AstNode>();
            while (true) {
                if (token[tp][0] == '"') {
                    list.Add(AstNode.String(token[tp].Substring(1, token[tp].Length - 2)));
                } else if (Char.IsLetter(token[tp], 0)) {
                    list.Add(AstNode.String(token[tp]));
                } else {
                    throw new Exception("Expected property name.");
                }
                ++tp;
                Expect(":");
                list.Add(ParseExpression(Precedence.None));
                if (token[tp] != ",") {
                    break;
                }
                ++tp;
            }
            node.sub = list.ToArray();
        }
        Expect("}");
        return node;
    }

    /// <summary>
    /// Builds an A_NEW node with one sub node per element, and '[]' leaves sub unset. After a comma
    /// another expression is required, so a trailing comma throws.
    /// </summary>
    AstNode ParseArrayExpression() {
        AstNode node = new AstNode();
        node.op = Op.A_NEW;
        node.resultType = ValueType.Array;
        Expect("[");
        if (token[tp] != "]") {
            List<AstNode> list = new List<AstNode>();
            while (true) {
                list.Add(ParseExpression(Precedence.None));
                if (token[tp] != ",") {
                    break;
                }
                ++tp;
            }
            node.sub = list.ToArray();
        }
        Expect("]");
        return node;
    }

    /// <summary>
    /// Entered with tp on '('. Only a bare symbol can be called; sub holds the callee first and
    /// then the arguments, and the call takes the callee symbol's type.
    /// </summary>
    AstNode ParseCallExpression(AstNode lhs) {
        ++tp;
        if (lhs.op != Op.AST_SYMBOL) {
            throw new Exception("Can only (currently) invoke function symbols.");
        }
        var l = new List<AstNode>();
        l.Add(lhs);
        while (token[tp] != ")") {
            l.Add(ParseExpression(Precedence.None));
            if (token[tp] != ",") {
                break;
            }
            ++tp;
        }
        Expect(")");
        return new AstNode {
            op = Op.CALL,
            resultType = lhs.resultType,
            sub = l.ToArray()
        };
    }

    /// <summary>
    /// Index and member results are typed Var, so they need 'as' before operators such as '+' or
    /// '&lt;' accept them.
    /// </summary>
    AstNode ParseElementExpression(AstNode lhs) {
        Expect("[");
        AstNode rhs = ParseExpression(Precedence.Grouping);
        Expect("]");
        return AstNode.Binary(ValueType.Var, Op.AST_ELEMENT, lhs, rhs);
    }

    AstNode ParseMemberExpression(AstNode lhs) {
        Expect(".");
        // The member name is stored as a string node, so 'a.b' becomes AST_MEMBER with a on the
        // left and the string "b" on the right.
        string rhs = token[tp++];
        if (!Char.IsLetter(rhs, 0)) {
            throw new Exception("Expected an identifier");
        }
        var n = AstNode.String(rhs);
        return AstNode.Binary(ValueType.Var, Op.AST_MEMBER, lhs, n);
    }

    /// <summary>
    /// Checked before symbol lookup, so a declared symbol cannot take the names JsonParse or
    /// JsonStringify. On a match it consumes through the closing ')' and returns true; otherwise it
    /// consumes nothing.
    /// </summary>
    bool TryParseIntrinsic(out AstNode node) {
        switch(token[tp]) {
        case "JsonParse":
            tp++;
            Expect("(");
            node = AstNode.Unary(ValueType.Var, Op.S_PARSE_JSON,
                                 ParseExpression(Precedence.None));
            node.lhs.ExpectResult(ValueType.String);
            Expect(")");
            return true;
        case "JsonStringify":
            tp++;
            Expect("(");
            AstNode argument = ParseExpression(Precedence.None);
            // A non-Var argument is wrapped in an 'as var' conversion so that V_TO_JSON receives a
            // Var operand.
            if (argument.resultType != ValueType.Var) {
                argument = AstNode.Unary(ValueType.Var, Op.AST_AS, argument);
            }
            node = AstNode.Unary(ValueType.String, Op.V_TO_JSON, argument);
            node.lhs.ExpectResult(ValueType.Var);
            Expect(")");
            return true;
        default:
            node = null;
            return false;
        }
    }

    /// <summary>
    /// An else right after the true branch is taken, so a dangling else binds to the nearest if;
    /// without one, the third child is null.
    /// </summary>
    AstNode ParseIfStatement() {
        ++tp;
        Expect("(");
        AstNode cond = ParseExpression(Precedence.None);
        Expect(")");
        AstNode truePath = ParseStatement();
        AstNode falsePath = null;
        if (tp < token.Length && token[tp] == "else") {
            tp++;
            falsePath = ParseStatement();
        }
        return AstNode.Ternary(ValueType.Void, Op.IF, cond, truePath, falsePath);
    }

    /// <summary>
    /// Each clause may be empty and is then null; sub holds init, cond, incr and body in that
    /// order. Clauses are expressions, so 'int i = 0' is not accepted as init.
    /// </summary>
    AstNode ParseForStatement() {
        AstNode init = null;
        AstNode cond = null;
        AstNode incr = null;

        tp++;
        Expect("(");
        if (token[tp] != ";") {
            init = ParseExpression(Precedence.None);
        }
        Expect(";");
        if (token[tp] != ";") {
            cond = ParseExpression(Precedence.None);
        }
        Expect(";");
        if (token[tp] != ")") {
            incr = ParseExpression(Precedence.None);
        }
        Expect(")");

        AstNode body = ParseStatement();
        return new AstNode {
            op = Op.AST_FOR,
            sub = new AstNode[] { init, cond, incr, body }
        };
    }

    AstNode ParseBlockStatement() {
        Expect("{");
        AstNode block = ParseStatementList();
        Expect("}");
        return block;
    }

    /// <summary>
    /// Entered on the return-type token. The new scope copies only functions and constants, so the
    /// enclosing variables are not visible inside the body. The arguments are declared first, then
    /// the function's own symbol so the body can call itself. The result is registered through the
    /// enclosing scope's NewFunction.
    /// </summary>
    void ParseFunctionStatement(int returnTypeIdx) {
        ++tp;
        string functionName = token[tp++];
        List<ValueType> argTypes = new List<ValueType>();

        // Open a new scope while we parse the argument list.
        Scope enclosing = scope;
        scope = new Scope { symbols = enclosing.symbols.Where(s => s.Value.func != null || s.Value.isConst).ToDictionary(s => s.Key, s => s.Value) };

        Expect("(");
        while (token[tp] != ")") {
            ValueType type = ParseType();
            string name = token[tp++];
            scope.NewSymbol(type, name, null);
            argTypes.Add(type);
            if (token[tp] != ",") {
                break;
            }
            ++tp;
        }
        Expect(")");

        Function fn = new Function();
        fn.name = functionName;
        fn.resultType = (ValueType)returnTypeIdx;
        fn.arguments = argTypes.ToArray();
        // Dictionary.Add throws if an argument already uses the function's name.
        scope.symbols.Add(functionName, new Symbol { name = functionName, index = -1, type = fn.resultType, func = fn });

        AstNode block = ParseBlockStatement();
        enclosing.NewFunction(fn, scope, block);
        scope = enclosing;
    }

    /// <summary>
    /// Declares a bodiless external function, as in 'import int f(int, int, float)'. localCounts
    /// counts arguments per type at slot type - 1; here the int slot gets 2 and the float slot 1.
    /// </summary>
    void ParseImportStatement() {
        ++tp;
        var resultType = ParseType();
        var functionName = token[tp++];
        var argTypes = new List<ValueType>();
        Expect("(");
        while (token[tp] != ")") {
            argTypes.Add(ParseType());
            if (token[tp] != ",") {
                break;
            }
            ++tp;
        }
        Expect(")");

        var fn = new Function();
        fn.name = functionName;
        fn.resultType = resultType;
        fn.arguments = argTypes.ToArray();
        fn.localCounts = new int[(int) ValueType.Count - 1];
        foreach (ValueType type in argTypes) {
            fn.localCounts[(int) type - 1]++;
        }
        scope.NewFunction(fn, null, null);
    }

    ValueType ParseType() {
        int result = TryParseType();
        if (result < 0) {
            throw new Exception("Expected type, got: " + token[tp]);
        }
        tp++;
        return (ValueType) result;
    }

    /// <summary>
    /// Returns the current token's index in the type-name list, or -1, without consuming it.
    /// </summary>
    int TryParseType() {
        string[] typenames = {"void", "bool", "int", "float",
                              "string", "object", "array",
                              "var"};
        return Array.FindIndex(typenames, delegate(string tok) {
            return tok == token[tp];
        });
    }

    /// <summary>
    /// Parses one statement and consumes its ';', except for blocks, if and for. It returns null
    /// for function, const and import declarations and for variables declared without an
    /// initializer.
    /// </summary>
    AstNode ParseStatement() {
        if (tp >= token.Length) {
            throw new Exception("unexpected end of file");
        }

        AstNode node = null;

        int varTypeIdx = TryParseType();
        if (varTypeIdx >= 0) {
            // check for a function declaration, which is "Type name("
            if (token[tp + 2] == "(") {
                ParseFunctionStatement(varTypeIdx);
                return null;
            } else if (varTypeIdx == 0) {
                throw new Exception("can't use \'void\' as a variable type");
            }

            // The variable is declared before its initializer, and tp is left on the name, so 'int
            // x = 5' parses as the store expression 'x = 5'.
            scope.NewSymbol((ValueType) varTypeIdx, token[++tp], null);
            if (token[tp + 1] == "=") {
                // "Type name = expr"
                node = ParseExpression(Precedence.None);
            } else {
                // "Type name"
                ++tp;
            }
        } else if (token[tp] == "const") {
            ++tp;
            string constantName = token[tp++];
            Expect("=");

            // The initializer must fold to a single AST_CONST through Optimize, and that node is
            // stored as the symbol's value.
            AstNode init =  ParseExpression(Precedence.None);
            init.Optimize(scope);
            if (init.op != Op.AST_CONST) {
                throw new Exception("couldn't statically evaluate constant value for " + constantName);
            }

            scope.NewSymbol(init.resultType, constantName, init);
        } else if (token[tp] == "import") {
            ParseImportStatement();
        } else if (token[tp] == "return") {
            ++tp;
            // A bare 'return;' gets an AST_NONE operand, so RETURN always has a child.
            node = tp < token.Length && token[tp] == ";" ? AstNode.Simple(Op.AST_NONE) : ParseExpression(Precedence.None);
            node = AstNode.Unary(ValueType.Void, Op.RETURN, node);
        } else if (token[tp] == "{") {
            // Blocks, if and for return here, so they take no trailing ';'.
            return ParseBlockStatement();
        } else if (token[tp] == "if") {
            return ParseIfStatement();
        } else if (token[tp] == "for") {
            return ParseForStatement();
        } else if (token[tp] == "break") {
            ++tp;
            node = AstNode.Simple(Op.AST_BREAK);
        } else if (token[tp] == "continue") {
            ++tp;
            node = AstNode.Simple(Op.AST_CONTINUE);
        } else {
            node = ParseExpression(Precedence.None);
        }

        Expect(";");
        return node;
    }

    /// <summary>
    /// Stops at '}' or the end of input and leaves '}' for ParseBlockStatement. Null results from
    /// declarations are dropped, so the block holds only nodes to run.
    /// </summary>
    public AstNode ParseStatementList() {
        var l = new List<AstNode>();
        while (tp < token.Length && token[tp] != "}") {
            var node = ParseStatement();
            if (node != null) {
                l.Add(node);
            }
        }
        return new AstNode {
            op = Op.AST_BLOCK,
            sub = l.ToArray(),
        };
    }
}

} // namespace TorsaLia
