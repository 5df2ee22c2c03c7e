//
// TorsaLia Op Code
//

namespace TorsaLia
{
    /// <summary>
    /// Each opcode is one byte, so at most 256 values fit. Members number themselves upward from
    /// NOP, so inserting one renumbers every op after it.
    /// </summary>
    public enum Op : byte
    {
        NOP = 0, // nop

        B_NOT, // ( a -- !a )
        B_AND, // ( a b -- a && b )
        B_OR,  // ( a b -- a || b )
        B_XOR, // ( a b -- a ^ b )

        I_MUL, // ( a b -- a * b )
        I_DIV, // ( a b -- a / b )
        I_ADD, // ( a b -- a + b )
        I_SUB, // ( a b -- a - b )
        I_NEG, // ( a -- -a )

        F_MUL, // ( a b -- a * b )
        F_DIV, // ( a b -- a / b )
        F_ADD, // ( a b -- a + b )
        F_SUB, // ( a b -- a - b )
        F_NEG, // ( a -- -a )

        S_ADD, // ( a b -- a + b )

        B_EQ, // ( a b -- a == b )
        I_EQ, // ( a b -- a == b )
        I_LT, // ( a b -- a < b )
        I_GT, // ( a b -- a > b )
        F_EQ, // ( a b -- a == b )
        F_LT, // ( a b -- a < b )
        F_GT, // ( a b -- a > b )
        S_EQ, // ( a b -- a == b )

        S_LEN,       // ( a -- a.length )
        S_SUB,       // ( a b c -- a.substring(b, c) )
        S_TOLOWER,   // ( a -- a.toLower() )
        S_TOUPPER,   // ( a -- a.toUpper() )
        S_STARTSWITH, // ( a b -- a.startsWith(b) )
        S_ENDSWITH,   // ( a b -- a.endsWith(b) )

        B_TRUE,  // ( -- true )
        B_FALSE, // ( -- false )

        V_NULL, // ( -- null )

        I_U8, // ( -- getImmidateU8() )
        I_CONST, // ( -- getImmidateI32() )
        F_CONST, // ( -- getImmidateF32() )
        S_CONST, // ( -- getImmidateU16String() )

        CALL,   // ( funcId immU8-params )
        RETURN, // ( [value] )
        /// <summary>
        /// The immU8 offset limits a forward branch to 255; longer branches need LONG_IF.
        /// </summary>
        IF,     // ( cond -- cond == 0 ? +immU8 : +1 )
        ELSE,   // ( -- +immU8 )
        /// <summary>
        /// Jumps back at most 255, the largest immU8 value.
        /// </summary>
        CONTINUE,  // ( -- pc = pc - immU8 ) for while

        // long jump
        LONG_IF, // ( cond -- cond == 0 ? +immU16 : +2 )
        LONG_JUMP,  // ( -- +immU16 )

        // Local Var
        B_LOAD,   // immU8: stackIndex
        I_LOAD,
        F_LOAD,
        S_LOAD,
        O_LOAD,
        A_LOAD,
        V_LOAD,   // end of typed load, order of these is must match to ValeType.
        /// <summary>
        /// Each typed group runs Bool through Var in ValueType order. Float is Bool + 2, so F_STORE
        /// is B_STORE + 2.
        /// </summary>
        B_STORE,  // immU8: stackIndex
        I_STORE,
        F_STORE,
        S_STORE,
        O_STORE,
        A_STORE,
        V_STORE,   // end of typed store, order of these is must match to ValeType.
        B_POP, // immU8 for popCount
        I_POP, // immU8 for popCount
        F_POP, // immU8 for popCount
        S_POP, // immU8 for popCount
        O_POP, // immU8 for popCount
        A_POP, // immU8 for popCount
        V_POP, // immU8 for popCount ~ end of typed pop,
        B_DUP,
        I_DUP,
        F_DUP,
        S_DUP,
        O_DUP,
        A_DUP,
        V_DUP,   // end of typed dup, order of these is must match to ValeType.

        // TX Conv
        B_TO_V,
        I_TO_V,
        F_TO_V,
        S_TO_V,
        O_TO_V,
        A_TO_V,   // end of B_TO_V, order of these is must match to ValeType.

        /// <summary>
        /// The conversion groups stop at Array; there is no Var-to-Var op.
        /// </summary>
        V_TO_B,
        V_TO_I,
        V_TO_F,
        V_TO_S,
        V_TO_O,
        V_TO_A,   // end of V_TO_B, order of these is must match to ValeType.

        // Object
        O_NEW, // ( -- value)
        O_GET, // ( object key -- value)
        O_SET, // ( object key value -- )
        O_HAS, // ( object key -- bool)
        O_DEL, // ( object key -- )
        O_KEYS, // ( object -- array)

        // Array
        A_NEW,      // ( -- array )
        A_LEN,      // ( array -- i32 )
        A_GET,      // ( array i32 -- value )
        A_SET,      // ( array i32 value -- )
        A_PUSH_V,
        A_POP_V,    // ( array -- value )
        /// <summary>
        /// Here and in the next two ops the array is on top of the stack, unlike A_GET and A_SET.
        /// </summary>
        A_SLICE,    // ( i32 i32 array -- array )
        A_REMOVE_AT,  // ( i32 array -- )
        A_INSERT_AT,  // ( value i32 array -- )

        // JSON
        V_TO_JSON, // ( value -- string ) U8:option
        S_PARSE_JSON,  // ( string -- value ) ※ JSONパースエラー発生時は中断する

        // Js* from Ast Node
        AST_SYMBOL, // U16: strIndex -  PC 値を1ワード進める
        AST_BLOCK,  // U16ブロックサイズ + ブロック内のデータ
        AST_FOR, // U16: var name U24: waitKey
        AST_BREAK,
        AST_CONTINUE,
        AST_AS,
        AST_ELEMENT,
        AST_MEMBER, // U8: ドット後の識別子を示すタグ、U8: 識別子の数、以下 その回数分ワード毎の識別子 ※最後の識別子の次の要素を指す

        /// <summary>
        /// These aliases share values with real ops, so ToString on such a value may return either
        /// name.
        /// </summary>
        AST_CONST = NOP, // a literal, or a const symbol Optimize replaced: compiled by its resultType
        AST_NONE = NOP,  // a node with no op of its own (null): compiled by its resultType
        /// <summary>
        /// The range spans B_TRUE to S_CONST; any op added inside that span joins it.
        /// </summary>
        TRUE = B_TRUE,   // first of the ops pushing a constant
        CONST = S_CONST, // last of the ops pushing a constant
        LDC_0 = I_CONST,   // first of the ops loading a constant by its immU8 index
        L_LDC_3 = S_CONST, // last of the ops loading a constant by its immU8 index
    }

    /// <summary>
    /// Void is 0 and Count equals the number of members before it, 8.
    /// </summary>
    public enum ValueType
    {
        Void,
        Bool,
        Int,
        Float,
        String,
        Object,
        Array,
        Var,
        Count,
    }
}
