/*
 * Parses a text grammar of production rules and expands it at random. Parse turns the rule file
 * into ProductionRule objects keyed by symbol, registering each named condition as a bit flag.
 * FromResource loads the file and hashes it with MD5; when a caller passes a different earlier
 * hash, it parses the cached copy of that earlier file instead. GetProduction picks one
 * alternative, either the first whose condition the state bitmask satisfies or one chosen by
 * weight. ProductionContext then walks that alternative, repeating each symbol a random count
 * within its range.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System;
using UnityEngine;

public class ProductionRule
{
	public string symbol;

	/// <summary>
	/// Sum of the weights; only set for rules without conditions.
	/// </summary>
	public float probabilityTotal;
	public float[] probabilities;
	public ProductionLogic[] conditions;
	/// <summary>
	/// productions[i] pairs with probabilities[i] for weighted rules and with conditions[i] for
	/// conditional rules.
	/// </summary>
	public SymbolRange[][] productions;

	/// <summary>
	/// Shared zero-length result for a conditional rule with no match and no fallback alternative.
	/// </summary>
	static SymbolRange[] emptyProduction = new SymbolRange[0];

	/// <summary>
	/// value is scaled by the weight total, so callers pass a number in [0, 1).
	/// </summary>
	public SymbolRange[] GetProduction(float value, int state)
	{
		value *= probabilityTotal;

		int i = 0;
		if(conditions != null)
		{
			for (; i < conditions.Length; ++i)
			{
				// A condition holds when every requirement bit is set in state and no exclusion
				// bit is. Alternatives after the conditioned ones serve as the fallback at index
				// conditions.Length.
				if (conditions[i].requirements == (conditions[i].requirements & state)
				 && (conditions[i].exclusions & state) == 0)
				{
					return productions[i];
				}
			}

			if (i < productions.Length)
				return productions[i];
				
			return emptyProduction;
		}

		while (i < probabilities.Length - 1 && probabilities[i] < value) value -= probabilities[i++];
		return productions[i];
	}
}

public class GenerationRules
{
	Dictionary<string, ProductionRule> rules;
	Dictionary<string, int> states;

	/// <summary>
	/// The hash of the rules file resource.
	/// </summary>
	public string hash;

	public static GenerationRules FromResource(string path, string hash = null)
	{
		string contents;
		string newHash;
		
		// get the data from the current file
		GetContentsAndHashOfFile(path, out contents, out newHash);
		
		// if we supply an existing hash that differs from the file...
		string oldContents;
		// The earlier file is used only when a hash is given, differs from the current one, and
		// matches a cached file; otherwise the current file is parsed.
		if (!string.IsNullOrEmpty(hash)
			&& string.Compare(hash, newHash) != 0
			&& GetContentsOfCachedRules(out oldContents, hash))
		{
			// ... use the old file instead
			contents = oldContents;
			newHash = hash;
		}
		
		// parse the contents and update the hash as we wish
		GenerationRules rules = new GenerationRules();
		rules.Parse(contents, path);
		rules.hash = newHash;
		return rules;
	}
	
	static void LoadRulesCache()
	{
		// lazy load rule caches only if not cached and not usable
		if (object.ReferenceEquals(null, oldRulesCache))
		{
			// The cache is built once from every text asset under ResourceRoot/Rules, keyed by the
			// MD5 of its text.
			string searchPath = Global.ResourceRoot + "/Rules";
			TextAsset[] rules = Resources.LoadAll<TextAsset>(searchPath);
			oldRulesCache = new Dictionary<string, string>(rules.Length);
			foreach (TextAsset rule in rules)
			{
				string hash = GetHashFromText(rule.text);
				oldRulesCache.Add(hash, rule.text);
			}
		}
	}
	
	public static void GetContentsAndHashOfFile(string path, out string contents, out string hash)
	{
		TextAsset ruleResource = Resources.Load<TextAsset>(path);
		contents = ruleResource.text;
		hash = GetHashFromText(contents);
	}
	
	public static bool GetContentsOfCachedRules(out string contents, string hash)
	{
		// make sure cache is loaded
		LoadRulesCache();
		
		// try to get rule file out of the cache
		return oldRulesCache.TryGetValue(hash, out contents);
	}

	private static string GetHashFromText(string fileContents)
	{
		// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters.
		using (MD5 md5 = System.Security.Cryptography.MD5.Create())
		{
			byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(fileContents));
			
			StringBuilder stringBuilder = new StringBuilder();
			
			for (int i = 0; i < data.Length; ++i)
			{
				stringBuilder.Append(data[i].ToString("x2"));
			}

			return stringBuilder.ToString();
		}
	}

	private int CreateLogicState(string label)
	{
		if (states == null)
		{
			states = new Dictionary<string, int>();
		}
		else if (states.ContainsKey(label))
		{
			return states[label];
		}

		// Each new label gets the next power of two (1, 2, 4, …); a label seen before returns its
		// existing flag.
		int flag = 1 << states.Count;
		states.Add(label, flag);
		return flag;
	}

	/// <summary>
	/// Names never registered by a condition are ignored, and with no conditions at all the state
	/// is 0.
	/// </summary>
	public int GetLogicState(string[] flags)
	{
		if (states == null) return 0;
		int state = 0;
		int val;
		for (int i = 0; i < flags.Length; ++i)
			if (states.TryGetValue(flags[i], out val)) state |= val;
		return state;
	}

	/// <summary>
	/// Reads tokens from index 0 up to the one ending in ')' and returns how many it used. "(a !b)
	/// x" yields requirement a and exclusion b and returns 2. Parentheses and '!' are stripped from
	/// the array in place.
	/// </summary>
	private int ParseLogic(string[] symbols, out ProductionLogic condition)
	{
		condition.requirements = 0;
		condition.exclusions = 0;

		int i = 0;
		int symStart = 0;

		if(symbols[i][symStart] == '(') ++symStart;

		bool end = false;
		do {
			int symEnd = symbols[i].Length;

			bool exclude = false;

			if(symbols[i][symEnd - 1] == ')')
			{
				end = true;
				--symEnd;
			}

			if(symbols[i][symStart] == '!')
			{
				exclude = true;
				++symStart;
			}

			if(symStart > 0 || symEnd < symbols[i].Length)
				symbols[i] = symbols[i].Substring(symStart, symEnd - symStart);

			// An empty name, as in "()", registers no flag.
			if(symEnd - symStart > 0)
			{
				int flag = CreateLogicState(symbols[i]);

				if(!exclude) condition.requirements |= flag;
				else condition.exclusions |= flag;
			}

			++i;
			symStart = 0;
		}
		while(!end);

		return i;
	}

	/// <summary>
	/// A non-indented line names a symbol, and each following non-blank line is one alternative;
	/// lines starting with '#' are skipped. An alternative may begin with "%weight" or a "(…)"
	/// condition and lists space-separated symbols.
	/// </summary>
	public void Parse(string input, string fileName)
	{
		List<ProductionRule> newRules = new List<ProductionRule>();
		StringReader reader = new StringReader(input);
		int line = 0;

		while (true)
		{
			string inputLine = reader.ReadLine();
			++line;
			if (inputLine == null)
				break;
			if (inputLine.Length == 0)
				continue;
			if (inputLine[0] == '#')
				continue;

			ProductionRule rule = new ProductionRule();
			rule.symbol = inputLine;

			List<SymbolRange[]> productions = new List<SymbolRange[]>();
			List<float> probabilities = new List<float>();
			List<ProductionLogic> conditions = new List<ProductionLogic>();

			inputLine = reader.ReadLine();
			++line;
			while (!string.IsNullOrEmpty(inputLine))
			{
				int ind = 0;

				// Only one leading tab is skipped for the comment check; Trim removes the rest
				// before splitting.
				if (inputLine[0] == '\t') ++ind;

				if (inputLine[ind] != '#')
				{
					float probability = 1f;

					ProductionLogic condition;

					string[] symbols = inputLine.Trim().Split(' ');
					int sd = 0;

					if (symbols[sd][0] == '%')
					{
						// Invariant culture makes "%0.5" parse the same in every locale.
						probability = float.Parse(symbols[sd++].Substring(1), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (symbols[sd][0] == '(')
					{
						condition = new ProductionLogic();
						sd += ParseLogic(symbols, out condition);
						// Each condition is inserted at the index its alternative is about to
						// take, so conditions[i] guards productions[i].
						conditions.Insert(productions.Count, condition);
					}

					SymbolRange[] production = new SymbolRange[symbols.Length - sd];

					for (int i = 0; i < production.Length; ++i)
					{
						int si = sd + i;
						production[i].min = 1;
						production[i].max = 1;
						production[i].symbol = symbols[si];

						// "tree:2-4" gives symbol tree with range 2..4, and "tree:3" gives 3..3; a
						// ':' at position 0 is not treated as a range.
						int range = symbols[si].IndexOf(':');
						if (range > 0)
						{
							production[i].symbol = symbols[si].Substring(0, range);

							int dash = symbols[si].IndexOf('-', range);

							if (dash < 0) {
								production[i].min = production[i].max = int.Parse(symbols[si].Substring(range + 1));
							}
							else {
								production[i].min = int.Parse(symbols[si].Substring(range + 1, dash - range - 1));
								production[i].max = int.Parse(symbols[si].Substring(dash + 1));
							}
						}
					}

					productions.Add(production);
					probabilities.Add(probability);
				}

				inputLine = reader.ReadLine();
				++line;
			}

			rule.productions = productions.ToArray();
			
			// A rule with any condition uses conditional selection, and its weights are dropped.
			if (conditions.Count > 0)
			{
				rule.conditions = conditions.ToArray();
			}
			else
			{
				rule.probabilities = probabilities.ToArray();
				rule.probabilityTotal = 0;
				foreach (float p in rule.probabilities) rule.probabilityTotal += p;
			}

			newRules.Add(rule);
		}

		rules = new Dictionary<string, ProductionRule>(newRules.Count);
		// A symbol defined twice makes Dictionary.Add throw, so each symbol must head exactly one
		// rule.
		foreach (ProductionRule r in newRules) rules.Add(r.symbol, r);
	}

	public bool TryGetRule(string symbol, out ProductionRule rule)
	{
		return rules.TryGetValue(symbol, out rule);
	}

	public HashSet<string> GetTerminalSymbolsSet()
	{
		var terminalSymbols = new HashSet<string>();

		foreach (var rule in rules.Values)
			foreach (var prod in rule.productions)
				foreach (var symbol in prod)
					if (!rules.ContainsKey(symbol.symbol)) terminalSymbols.Add(symbol.symbol);

		return terminalSymbols;
	}

	public string[] GetTerminalSymbols()
	{
		var terminalSymbols = GetTerminalSymbolsSet();
		var result = new string[terminalSymbols.Count];
		terminalSymbols.CopyTo(result);
		return result;
	}

	public HashSet<string> GetAxiomSymbolsSet() 
	{
		var axiomSymbols = new HashSet<string>(rules.Keys);

		foreach (var rule in rules.Values)
			foreach (var prod in rule.productions)
				foreach (var symbol in prod)
					if (axiomSymbols.Contains(symbol.symbol)) axiomSymbols.Remove(symbol.symbol);

		return axiomSymbols;
	}

	public HashSet<string> GetRuleSymbolsSet()
	{
		return new HashSet<string>(rules.Keys);
	}

	public string[] GetAxiomSymbols()
	{
		var axiomSymbols = GetAxiomSymbolsSet();
		var result = new string[axiomSymbols.Count];
		axiomSymbols.CopyTo(result);
		return result;
	}

	public bool RuleIsDeterministic(string symbol, HashSet<string> visited = null)
	{
		ProductionRule rule;
		if (!TryGetRule(symbol, out rule)) return true;
		// A rule reached with more than one weighted alternative is nondeterministic. Conditional
		// rules have no weights and are judged only through their symbols, and symbols without
		// rules count as deterministic.
		if (rule.probabilities != null && rule.probabilities.Length > 1) return false;
		if (visited == null) visited = new HashSet<string>();
		// The visited set stops recursion on cyclic rules.
		if (!visited.Add(symbol)) return true;

		foreach (var prod in rule.productions)
			foreach (var symbolRange in prod)
				if (!RuleIsDeterministic(symbolRange.symbol, visited)) return false;

		return true;
	}
	
	// old resources cache
	static Dictionary<string, string> oldRulesCache = null;
}

/// <summary>
/// A cursor over one production that keeps how many copies of the current symbol are drawn and
/// emitted.
/// </summary>
public class ProductionContext
{
	public SymbolRange[] production;
	public int current;
	public int toProduce;
	public int produced;

	public ProductionContext(SymbolRange[] prod)
	{
		this.production = prod;
		this.current = 0;
		this.produced = 0;
		this.toProduce = 0;
	}

	public string GetNextSymbol(System.Random rng, out bool out_isTail)
	{
		while (this.current < this.production.Length)
		{
			if (this.produced == 0)
			{
				// A count is drawn when a symbol starts; the + 1 makes max inclusive, and a draw
				// of 0 skips the symbol.
				this.toProduce = rng.Next(this.production[this.current].min, 1 + this.production[this.current].max);
			}

			if (this.produced >= this.toProduce)
			{
				++this.current;
				this.produced = 0;
			}
			else
			{
				++this.produced;
				// isTail marks the last copy of the last symbol. For [a:1-2, b] with 2 drawn for
				// a, the calls return a, a, b (tail), then null.
				out_isTail = (this.produced >= this.toProduce) && !(this.current + 1 < this.production.Length);
				return this.production[this.current].symbol;
			}
		}

		// Once exhausted, every call returns null with isTail true.
		out_isTail = true;
		return null;
	}
}
