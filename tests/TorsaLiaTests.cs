/*
 * Compiles small scripts with Compiler.FromSource and evaluates the resulting Function. The tests
 * check results, a callback into an imported function, float literals that do not depend on the
 * culture, and the exact text of compile and evaluation errors. This class does not derive from
 * GameTest, so it gets no engine reset and no device folder.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using TorsaLia;

public class TorsaLiaTests
{
	// J27: a script is compiled to byte code and run on the VM, calling back an imported function.
	[Fact]
	public void ScriptCompilesAndRuns()
	{
		Function script = Compiler.FromSource(@"
			import void report(int);
			const label = ""total: "";
			float rate = 1.25;
			int square(int x) { return x * x; }
			int sumSquares(int n) {
				int total = 0;
				int i;
				for (i = 0; i < 100; i = i + 1) {
					if (i > n) {
						break;
					}
					total = total + square(i);
				}
				return total;
			}
			int sum = sumSquares(4);
			report(sum + 1);
			float scaled = (sum as float) * rate + 0.25;
			string size;
			if (scaled > 20.0) {
				size = ""big"";
			} else {
				size = ""small"";
			}
			var data = {size: size, values: [sum, scaled, true]};
			var back = JsonParse(JsonStringify(data));
			return label + JsonStringify(back) + "" "" + (back[""values""][1] as string);
		");
		var reported = new List<int>();
		// The imported function is bound after compiling: its execute hook pops the one Int
		// argument off the VM stack into the list.
		System.Array.Find(script.functions, f => f.name == "report").execute = (f, vm) => reported.Add(vm.StackPopAs<int>(ValueType.Int));

		// sumSquares(4) adds 0+1+4+9+16 = 30 and stops at i = 5. Then 30 * 1.25 + 0.25 = 37.75,
		// which is above 20.0, so size is "big". The JSON round trip keeps all three values, and
		// the float cast to string gives 37.75.
		Assert.Equal("total: {\"size\":\"big\",\"values\":[30,37.75,true]} 37.75", script.Eval<string>());
		// report is called exactly once, with sum + 1 = 31.
		Assert.Equal(new[] { 31 }, reported);
	}

	// A float literal means the same on a device whose language writes 37,75 (German).
	[Fact]
	public void FloatLiteralsDoNotDependOnTheDeviceLanguage()
	{
		CultureInfo machine = CultureInfo.CurrentCulture;
		// German writes a decimal comma, so a parse that followed the culture would misread 37.5.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.Equal(37.75f, Compiler.FromSource("return 37.5 + 0.25;").Eval<float>());
		}
		finally { CultureInfo.CurrentCulture = machine; }
	}

	[Theory]
	[InlineData("int x = \"a\";", "TypeError: Can't convert 'a' to Int.")]
	[InlineData("int x = 1 + \"a\";", "Mismatched types to operator: Int + String")]
	[InlineData("var x = JsonParse(1);", "TypeError: Expected an expression of type String, got Int.")]
	[InlineData("int x = (1 + 2;", "Mismatched brackets")]
	[InlineData("int x = 1", "Expected ';'")]
	[InlineData("var a = {x: 1}; var b = a; bool same = a == b;", "Bad LHS type for operator: ==")]
	public void ErrorsAreReportedAsTheParserReportsThem(string source, string message)
	{
		// Compiling and evaluating both happen inside the lambda, so an error from either stage is
		// caught and its message compared.
		Assert.Equal(message, Assert.Throws<System.Exception>(() => Compiler.FromSource(source).Eval()).Message);
	}

	// More constants than an operand byte can number: refused, not run with the wrong ones.
	[Fact]
	public void ScriptWithTooManyConstantsIsRefused()
	{
		// Three hundred distinct string literals plus the empty one make 301 constants, more than
		// the 256 that a byte operand can number.
		string source = "string s = \"\";" + string.Concat(Enumerable.Range(0, 300).Select(i => " s = s + \"" + i + "\";")) + " return s;";
		Assert.Equal("'S_CONST' operand out of range.", Assert.Throws<System.Exception>(() => Compiler.FromSource(source)).Message);
	}

	[Theory]
	[InlineData("int i; int n = 0; for (i = 0; i < 10; i = i + 1) { if (i == 5) break; if (i == 2) continue; n = n + i; } return n;", 8)]
	[InlineData("int n = 3; if (n > 2) return 7;", 7)]
	[InlineData("int one() { return 1; } return one();", 1)]
	[InlineData("int twice(int x) { return x * 2; } return twice(300) + 1;", 601)]
	[InlineData("int inc(int x) { return x + 1; } int incTwice(int x) { int y = inc(x); return inc(y); } return incTwice(5);", 7)]
	[InlineData("void nothing(int x) { if (x > 2) return; x = x + 1; } nothing(5); return 4;", 4)]
	[InlineData("int fact(int n) { if (n < 2) return 1; return n * fact(n - 1); } return fact(5);", 120)]
	[InlineData("var v = {a: 1}; v[\"b\"] = 2; return (v[\"a\"] as int) + (v[\"b\"] as int);", 3)]
	public void OrdinaryScriptsRun(string source, int result)
	{
		// First row: i runs 0 to 4 before the break at 5 and skips 2, so n = 0+1+3+4 = 8. In the
		// recursive row, fact(5) = 5*4*3*2*1 = 120.
		Assert.Equal(result, Compiler.FromSource(source).Eval<int>());
	}
}
