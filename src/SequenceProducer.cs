/*
 * Expands symbols depth-first: each stacked context yields symbols from one production, and a
 * symbol that names a rule pushes a context for that rule's production. Only symbols without a
 * rule reach the caller. A random draw and the state pick each production. An axiom with no rule
 * leaves the stack empty, so GetNextSymbol returns null at once.
 */
using System;
using System.Collections.Generic;

/// <summary>Generates a sequence of symbols based on the specified production rules set.</summary>
/// <remarks>The symbols may represent another rule object which takes priority during the pass,
/// pushing a new ProductionContext to the stack.</remarks>
public class SequenceProducer {
    private System.Random rng;
    private int state;
    private GenerationRules rules;
    private Stack<ProductionContext> contextStack;

    public SequenceProducer(GenerationRules rules, string axiom, System.Random nrng = null, int state = 0) {
        if (nrng == null) {
            rng = new System.Random();
        } else {
            rng = nrng;
        }
        this.rules = rules;
        this.state = state;

        contextStack = new Stack<ProductionContext>();
        ProductionRule rule;
        if (rules.TryGetRule(axiom, out rule)) {
            contextStack.Push(new ProductionContext(rule.GetProduction((float)rng.NextDouble(), this.state)));
        }
    }

    /// <summary>
    /// Starts again from the axiom with a new rng; rules and state stay as they were.
    /// </summary>
    public void Reset(string axiom, System.Random nrng) {
        rng = nrng;
        contextStack.Clear();

        ProductionRule rule;
        if (rules.TryGetRule(axiom, out rule)) {
            contextStack.Push(new ProductionContext(rule.GetProduction((float)rng.NextDouble(), state)));
        }
    }

    public string GetNextSymbol() {
        while (true) {
            if (contextStack.Count == 0) return null;

            ProductionContext context = contextStack.Peek();
            bool isFinished;
            string nextSymbol = context.GetNextSymbol(rng, out isFinished);
            // A finished context is popped, but a symbol it returned with that is still handled; a
            // null symbol continues with the context below.
            if (isFinished) {
                contextStack.Pop();
                if (nextSymbol == null) continue;
            }

            ProductionRule rule;
            // A rule symbol pushes its production, which is fully expanded before the outer
            // production yields its remaining symbols.
            if (rules.TryGetRule(nextSymbol, out rule)) {
                contextStack.Push(new ProductionContext(rule.GetProduction((float)rng.NextDouble(), state)));
            } else {
                return nextSymbol;
            }
        }
    }
}
