/*
 * Turns a trigger's list of conditions into one true-or-false answer, and works out the values
 * that adjust-variable actions write. A list with balanced bracket counts is turned into tokens
 * and parsed by the EvalOr, EvalAnd and EvalOperand descent; any other list is folded in one pass.
 * Single conditions reach variables, object states, visits, attempts, breakpoints and time through
 * IRuntimeState. Operands resolve through Resolve, are compared by the left value's type in
 * Compare, and are changed by ApplyOperation, which hands lists to ApplyListOperation. An optional
 * nextInt function can take the place of Random.Shared wherever a random integer is drawn.
 */
using System.Globalization;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>Evaluates trigger conditions and applies variable adjustments.</summary>
public static class ConditionEvaluator
{
    /// <summary>
    /// Combine conditions. With no parentheses the sequence is one flat OR:
    /// <c>A and B or C</c> reads <c>(A and B) or C</c>. With parentheses the list is
    /// re-read as an expression, in which <c>and</c> binds tighter than <c>or</c>.
    /// Unbalanced brackets fall back to the flat reading, so a half-typed group
    /// never silently flips which branch plays.
    /// </summary>
    public static bool Evaluate(IReadOnlyList<TriggerCondition> conditions, IRuntimeState state)
    {
        // An empty list places no restriction, so the trigger always passes.
        if (conditions.Count == 0) return true;
        // Both checks must hold, because the descent parser reads closing brackets without
        // checking them and needs every "(" matched.
        if (HasGroups(conditions) && GroupsBalanced(conditions))
        {
            // Every condition is evaluated up front, including those whose result cannot change
            // the outcome.
            var tokens = Tokens(conditions, state);
            var position = 0;
            return EvalOr(tokens, ref position);
        }

        // Walk the list once, left to right: every `or` seals the group before it.
        var result = false;
        // The group starts true so that the AND of its members stays true until one of them is
        // false.
        var group = true;
        for (var i = 0; i < conditions.Count; i++)
        {
            var condition = conditions[i];
            // The Logic of the first condition is ignored. For A and B or C the loop first holds
            // group = A, then A&B, and at C adds A&B to result and starts a new group, C; the
            // answer is (A&B)|C.
            if (i > 0 && condition.Logic == ConditionLogic.Or)
            {
                result |= group;
                group = true;
            }
            group &= Evaluate(condition, state);
        }
        // The last group has no later `or` to seal it, so it is added here.
        return result | group;
    }

    /// <summary>
    /// True when any condition opens or closes a bracket, even if the brackets do not pair up.
    /// </summary>
    public static bool HasGroups(IReadOnlyList<TriggerCondition> conditions) =>
        conditions.Any(c => c.OpenGroups > 0 || c.CloseGroups > 0);

    public static bool GroupsBalanced(IReadOnlyList<TriggerCondition> conditions)
    {
        // Running count of open brackets. Opens 1,0 with closes 0,1 give depth 1 and then 0, which
        // is balanced; a negative count or a dip below zero fails at once.
        var depth = 0;
        foreach (var condition in conditions)
        {
            if (condition.OpenGroups < 0 || condition.CloseGroups < 0) return false;
            depth += condition.OpenGroups - condition.CloseGroups;
            if (depth < 0) return false;
        }
        return depth == 0;
    }

    /// <summary>The conditions as tokens: the booleans, "(", ")", and the operators.</summary>
    private static List<object> Tokens(IReadOnlyList<TriggerCondition> cs, IRuntimeState state)
    {
        var tokens = new List<object>();
        for (var i = 0; i < cs.Count; i++)
        {
            // The operator of condition i comes before its own "(" tokens, so it joins the
            // condition to whatever precedes it.
            if (i > 0) tokens.Add(cs[i].Logic == ConditionLogic.Or ? "or" : "and");
            for (var g = 0; g < cs[i].OpenGroups; g++) tokens.Add("(");
            tokens.Add(Evaluate(cs[i], state));
            for (var g = 0; g < cs[i].CloseGroups; g++) tokens.Add(")");
        }
        return tokens;
    }

    // Recursive descent. `or` is the loosest operator and reads left to right,
    // `and` tighter than `or`; brackets tighter than either.

    private static bool EvalOr(List<object> t, ref int pos)
    {
        var result = EvalAnd(t, ref pos);
        while (pos < t.Count && t[pos] is "or")
        {
            pos++;
            // The right side is always parsed before `||` is applied, so pos advances past it even
            // when result is already true.
            result = EvalAnd(t, ref pos) || result;
        }
        return result;
    }

    private static bool EvalAnd(List<object> t, ref int pos)
    {
        var result = EvalOperand(t, ref pos);
        while (pos < t.Count && t[pos] is "and")
        {
            pos++;
            // The operand comes first for the same reason: pos must move past it whatever result
            // holds.
            result = EvalOperand(t, ref pos) && result;
        }
        return result;
    }

    private static bool EvalOperand(List<object> t, ref int pos)
    {
        if (t[pos] is "(")
        {
            pos++;
            var result = EvalOr(t, ref pos);
            // Skips the matching ")"; the balance check in Evaluate guarantees that it is there.
            pos++; // ")"
            return result;
        }
        return (bool)t[pos++];
    }

    /// <summary>
    /// Each Negate flag flips its test by comparing it with !Negate. Between with no Value2 uses
    /// Value for both ends, so it tests numeric equality.
    /// </summary>
    public static bool Evaluate(TriggerCondition condition, IRuntimeState state) =>
        condition switch
        {
            VariableCondition v when v.Operator is CompareOperator.Between
                or CompareOperator.NotBetween =>
                IsBetween(LeftOf(v, state), Resolve(v.Value, state),
                    v.Value2 is null ? Resolve(v.Value, state) : Resolve(v.Value2, state))
                    == (v.Operator == CompareOperator.Between),

            VariableCondition v => Compare(LeftOf(v, state), v.Operator,
                                           Resolve(v.Value, state), v.MatchCase),

            ObjectStateCondition o =>
                string.Equals(state.GetObjectState(o.ObjectId), o.StateName, StringComparison.OrdinalIgnoreCase)
                == !o.Negate,

            SlideVisitedCondition s => state.IsSlideVisited(s.SlideId) == !s.Negate,

            SceneVisitedCondition s => state.IsSceneVisited(s.SceneId) == !s.Negate,

            AttemptsCondition a => Compare(VarValue.FromNumber(state.GetAttempts(a.ObjectId)),
                                           a.Operator, VarValue.FromNumber(a.Count)),

            BreakpointCondition b => (state.CurrentBreakpoint == b.Breakpoint) == !b.Negate,

            TimeOnSlideCondition t => Compare(VarValue.FromNumber(state.SecondsOnSlide),
                                              t.Operator, VarValue.FromNumber(t.Seconds)),

            _ => throw new NotSupportedException($"Unknown condition {condition.GetType().Name}."),
        };

    public static VarValue LeftOf(VariableCondition v, IRuntimeState state)
    {
        // A variable that is not set reads as VarValue.Empty rather than null.
        var value = state.GetVariable(v.VariableName) ?? VarValue.Empty;
        return v.Part switch
        {
            ListPart.Count => VarValue.FromNumber(value.AsList().Count),
            ListPart.ItemAt => VarValue.FromText(
                ItemAt(value.AsList(), v.Index is null ? VarValue.FromNumber(1) : Resolve(v.Index, state))
                ?? string.Empty),
            _ => value,
        };
    }

    /// <summary>The 1-based item of a list, or null when the position is out of range.</summary>
    public static string? ItemAt(IReadOnlyList<string> items, VarValue position)
    {
        // Floors the position, so 2.9 reads item 2 and 0.5 reads item 0, which is out of range and
        // gives null; LeftOf turns null into empty text.
        var index = (int)Math.Floor(position.AsNumber());
        return index >= 1 && index <= items.Count ? items[index - 1] : null;
    }

    public static VarValue Resolve(ValueOperand operand, IRuntimeState state)
        => Resolve(operand, state, null);

    public static VarValue Resolve(ValueOperand operand, IRuntimeState state, Func<int, int, int>? nextInt)
    {
        if (operand.IsRandom)
        {
            // The integer range lies inside the bounds in either order. Min 1.5 and max 4.2 give
            // low 2 and high 4, and drawing from (2, 5) yields 2 to 4. Bounds 1.2 and 1.8 give low
            // 2 and high 1, so the result is 2.
            var low = (int)Math.Ceiling(Math.Min(operand.RandomMin, operand.RandomMax));
            var high = (int)Math.Floor(Math.Max(operand.RandomMin, operand.RandomMax));
            return VarValue.FromNumber(high < low ? low : (nextInt ?? Random.Shared.Next)(low, high + 1));
        }

        // A random setting wins over an expression, an expression wins over a variable name, and a
        // literal is used only when there is neither.
        if (operand.Expression is { } expression)
            return ValueExpression.Evaluate(expression, state.GetVariable);

        if (operand.VariableName is null) return operand.LiteralValue;

        return state.GetVariable(operand.VariableName) ?? VarValue.Empty;
    }

    /// <summary>
    /// An adjust-variable action, resolved. A missing or read-only variable is left
    /// unchanged; the result is converted to the variable's type, not just the operation's.
    /// </summary>
    public static (VarValue Result, bool Changed) ApplyAdjust(
        Variable? variable, VarValue current, AdjustVariableAction action, IRuntimeState state,
        Func<int, int, int>? nextInt = null)
    {
        if (variable is null || variable.Access == VariableAccess.ReadOnly)
            return (current, false);

        // With no index the position is 0. That is out of range, so RemoveAt and SetAt leave the
        // list alone.
        var index = action.Index is null ? VarValue.FromNumber(0) : Resolve(action.Index, state, nextInt);
        var next = ApplyOperation(current, action.Operation, Resolve(action.Value, state, nextInt), index, nextInt)
                       .ConvertTo(variable.Type);
        // Changed is whatever != between the converted result and current yields.
        return (next, next != current);
    }

    public static bool IsBetween(VarValue value, VarValue low, VarValue high)
    {
        var n = value.AsNumber();
        var lo = low.AsNumber();
        var hi = high.AsNumber();
        // The bounds may come in either order: 7 lies between 10 and 5.
        return n >= Math.Min(lo, hi) && n <= Math.Max(lo, hi);
    }

    public static bool Compare(VarValue left, CompareOperator op, VarValue right) =>
        Compare(left, op, right, false);

    public static bool Compare(VarValue left, CompareOperator op, VarValue right, bool matchCase)
    {
        if (op is CompareOperator.IsEmpty or CompareOperator.IsNotEmpty)
        {
            // A list is empty when it has no items; any other value is empty when its text form is
            // empty.
            var empty = left.Type == VariableType.List
                ? left.ListValue.Count == 0
                : left.ToString().Length == 0;
            return empty == (op == CompareOperator.IsEmpty);
        }

        switch (left.Type)
        {
            case VariableType.List:
                {
                    // A list's own =/<> and contains follow the same letter-case choice as
                    // anything else.
                    var cmp = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                    var items = left.ListValue;
                    if (op is CompareOperator.Equal or CompareOperator.NotEqual)
                    {
                        var other = right.AsList();
                        // Equality is item by item in order, so ["a","b"] and ["b","a"] differ.
                        var same = other.Count == items.Count
                            && !items.Where((t, i) => !string.Equals(t, other[i], cmp)).Any();
                        return same == (op == CompareOperator.Equal);
                    }
                    if (op is CompareOperator.Contains or CompareOperator.NotContains)
                    {
                        var item = right.ToString();
                        var has = items.Any(i => string.Equals(i, item, cmp));
                        return has == (op == CompareOperator.Contains);
                    }
                    // Ordering operators on a list compare its item count; a 3-item list LessThan
                    // 5 is true.
                    return Compare(VarValue.FromNumber(items.Count), op, right, matchCase);
                }
            case VariableType.Number:
                {
                    var l = left.NumberValue;
                    // The right side is converted to a number even when it is text.
                    var r = right.AsNumber();
                    return op switch
                    {
                        CompareOperator.Equal => l == r,
                        CompareOperator.NotEqual => l != r,
                        CompareOperator.LessThan => l < r,
                        CompareOperator.LessOrEqual => l <= r,
                        CompareOperator.GreaterThan => l > r,
                        CompareOperator.GreaterOrEqual => l >= r,
                        CompareOperator.Contains => left.ToString().Contains(right.ToString(), StringComparison.OrdinalIgnoreCase),
                        CompareOperator.NotContains => !left.ToString().Contains(right.ToString(), StringComparison.OrdinalIgnoreCase),
                        _ => false,
                    };
                }
            case VariableType.TrueFalse:
                {
                    var l = left.BoolValue;
                    var r = right.AsBool();
                    // Only = and <> mean anything for true/false values; every other operator
                    // yields false.
                    return op switch
                    {
                        CompareOperator.Equal => l == r,
                        CompareOperator.NotEqual => l != r,
                        _ => false,
                    };
                }
            default:
                {
                    var l = left.ToString();
                    var r = right.ToString();
                    var cmp = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                    // Order ignores case by lower-casing both, as the web player does.
                    var (lo, ro) = matchCase ? (l, r) : (l.ToLowerInvariant(), r.ToLowerInvariant());
                    return op switch
                    {
                        CompareOperator.Equal => string.Equals(l, r, cmp),
                        CompareOperator.NotEqual => !string.Equals(l, r, cmp),
                        CompareOperator.LessThan => string.CompareOrdinal(lo, ro) < 0,
                        CompareOperator.LessOrEqual => string.CompareOrdinal(lo, ro) <= 0,
                        CompareOperator.GreaterThan => string.CompareOrdinal(lo, ro) > 0,
                        CompareOperator.GreaterOrEqual => string.CompareOrdinal(lo, ro) >= 0,
                        CompareOperator.Contains => l.Contains(r, cmp),
                        CompareOperator.NotContains => !l.Contains(r, cmp),
                        _ => false,
                    };
                }
        }
    }

    public static VarValue ApplyOperation(VarValue current, VariableOperation op, VarValue operand) =>
        ApplyOperation(current, op, operand, VarValue.FromNumber(0), null);

    public static VarValue ApplyOperation(VarValue current, VariableOperation op, VarValue operand,
                                          VarValue index, Func<int, int, int>? nextInt)
    {
        // Lists are checked first so that list-only operations reach ApplyListOperation.
        if (current.Type == VariableType.List) return ApplyListOperation(current, op, operand, index, nextInt);
        // List operations have nothing to do on a single value.
        if (op is VariableOperation.Shuffle or VariableOperation.Remove or VariableOperation.RemoveAt
               or VariableOperation.SetAt or VariableOperation.Clear) return current;

        switch (op)
        {
            case VariableOperation.Assign:
                // The assigned value takes the current value's type, not the operand's.
                return operand.ConvertTo(current.Type);

            case VariableOperation.Toggle:
                return current.Type == VariableType.TrueFalse
                    ? VarValue.FromBool(!current.BoolValue)
                    : current;
        }

        // Text accepts only Add, which appends the operand's text form; every other arithmetic
        // operation leaves text as it is.
        if (current.Type == VariableType.Text)
            return op == VariableOperation.Add
                ? VarValue.FromText(current.ToString() + operand)
                : current;

        if (current.Type != VariableType.Number) return current;
        var a = current.NumberValue;
        var b = operand.AsNumber();

        // Dividing by zero keeps the current number rather than producing infinity.
        double result = op switch
        {
            VariableOperation.Add => a + b,
            VariableOperation.Subtract => a - b,
            VariableOperation.Multiply => a * b,
            VariableOperation.Divide => b == 0 ? a : a / b,
            _ => a,
        };

        // An overflowing result is discarded: 1e308 * 10 is infinite, so the old value stays.
        return double.IsFinite(result) ? VarValue.FromNumber(result) : current;
    }

    private static VarValue ApplyListOperation(VarValue current, VariableOperation op, VarValue operand,
                                               VarValue index, Func<int, int, int>? nextInt)
    {
        // Changes are made on a copy, so the list inside current is not altered.
        var working = current.ListValue.ToList();
        // Positions are 1-based and an out-of-range one is a no-op, not an error.
        var position = (int)Math.Floor(index.AsNumber());
        var inRange = position >= 1 && position <= working.Count;

        switch (op)
        {
            case VariableOperation.Assign:
                // Into a list, "Assign" means a list, from a line of text or another list alike.
                return operand.ConvertTo(VariableType.List);

            case VariableOperation.Add:
                // Adding a list appends each of its items, while any other operand becomes one
                // text item.
                if (operand.Type == VariableType.List) working.AddRange(operand.ListValue);
                else working.Add(operand.ToString());
                break;

            case VariableOperation.Remove:
                var item = operand.ToString();
                // Removes every match, not just the first, and ignores letter case.
                working.RemoveAll(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
                break;

            case VariableOperation.RemoveAt:
                if (inRange) working.RemoveAt(position - 1);
                break;

            case VariableOperation.SetAt:
                if (inRange) working[position - 1] = operand.ToString();
                break;

            case VariableOperation.Clear:
                working.Clear();
                break;

            case VariableOperation.Shuffle:
                {
                    var next = nextInt ?? Random.Shared.Next;
                    // Fisher-Yates.
                    for (int i = working.Count - 1; i > 0; i--)
                    {
                        // The exclusive upper bound i + 1 lets j equal i, so an item may stay in
                        // place. A nextInt supplied by the caller makes the order repeatable.
                        var j = next(0, i + 1);
                        (working[i], working[j]) = (working[j], working[i]);
                    }
                }
                break;

            default:
                // Operations with no list meaning, such as Subtract or Toggle, return current
                // unchanged.
                return current;
        }

        return VarValue.FromList(working);
    }

    /// <summary>
    /// Uses the invariant culture and up to twelve optional decimals, so 2.50 gives "2.5", 3.0
    /// gives "3" and 1/3 gives "0.333333333333".
    /// </summary>
    public static string FormatNumber(double d) =>
        d.ToString("0.############", CultureInfo.InvariantCulture);
}
