/*
 * Evaluates a text formula against named numeric arguments. EvaluateToInt builds a fresh Parser on
 * every call, so nothing is kept between evaluations. The Parser walks the string once with a
 * single cursor; each grammar method consumes its part and returns the value directly, with no
 * syntax tree built. Errors are raised as FormatException carrying the cursor position.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A formula over named arguments: numbers, names, + - * /, unary minus, parentheses and the
/// functions min(a, b, ...) and max(a, b, ...). Names are case-sensitive ("C" and "c" differ).
/// Bad syntax or an unknown name raises a FormatException.
/// </summary>
[Serializable]
public class Expression
{
    public struct Arg
    {
        internal readonly string Key;
        internal readonly double Value;

        public Arg(string _key, double _value)
        {
            Key = _key;
            Value = _value;
        }
    }

    [SerializeField] private string expression;

    public Expression(string _expression)
    {
        expression = _expression;
    }

    /// <summary>
    /// Evaluates and rounds to the nearest whole number, halves away from zero.
    /// </summary>
    public int EvaluateToInt(params Arg[] _args)
    {
        // Midpoint rounding away from zero: 2.5 gives 3 and -2.5 gives -3, where the default
        // banker's rounding would give 2 and -2.
        return (int)Math.Round(new Parser(expression, _args).Run(), MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Recursive descent: sum := product (('+'|'-') product)*, product := unary (('*'|'/') unary)*,
    /// unary := ('-'|'+') unary | primary, primary := number | name | name '(' args ')' | '(' sum ')'.
    /// </summary>
    private sealed class Parser
    {
        private readonly string text;
        private readonly Arg[] args;
        /// <summary>
        /// Shared cursor into text; every method reads from it and advances it past what it
        /// consumed.
        /// </summary>
        private int pos;

        public Parser(string _text, Arg[] _args)
        {
            text = _text;
            args = _args;
        }

        public double Run()
        {
            double value = Sum();
            SkipSpaces();
            // Sum stops at the first character it can't use, so leftovers mean bad syntax: in "2
            // 3" Sum returns 2 and the '3' is reported here.
            if (pos < text.Length) throw Error("Unexpected '" + text[pos] + "'");
            return value;
        }

        private double Sum()
        {
            double value = Product();
            while (true)
            {
                // Folding in the loop makes the operators left-associative: "8 - 3 - 2" is (8 - 3)
                // - 2 = 3.
                if (Eat('+')) value += Product();
                else if (Eat('-')) value -= Product();
                else return value;
            }
        }

        private double Product()
        {
            double value = Unary();
            while (true)
            {
                if (Eat('*'))
                {
                    value *= Unary();
                }
                else if (Eat('/'))
                {
                    value /= Unary();
                }
                else
                {
                    return value;
                }
            }
        }

        private double Unary()
        {
            // Signs sit below * and /, so "-2 * 3" is (-2) * 3, and repeated signs nest: "--2" is
            // 2.
            if (Eat('-')) return -Unary();
            if (Eat('+')) return Unary();
            return Primary();
        }

        private double Primary()
        {
            // Eat skips spaces itself, but the number and name scans below read text[pos]
            // directly, so spaces must be skipped first.
            SkipSpaces();
            if (Eat('('))
            {
                double value = Sum();
                Expect(')');
                return value;
            }
            if (pos >= text.Length) throw Error("Unexpected end");

            int start = pos;
            char c = text[pos];
            // The scan takes any run of digits and dots; a run like "1.2.3" reaches double.Parse,
            // which raises the FormatException.
            if (char.IsDigit(c) || c == '.')
            {
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
                return double.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
            }
            if (char.IsLetter(c) || c == '_')
            {
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
                string name = text.Substring(start, pos - start);
                // A name directly followed by '(' is a function call; otherwise it is looked up as
                // an argument.
                return Eat('(') ? Call(name, start) : Lookup(name, start);
            }
            throw Error("Unexpected '" + c + "'");
        }

        private double Call(string _name, int _start)
        {
            // Function names are matched ignoring case, unlike argument names.
            bool isMin = string.Equals(_name, "min", StringComparison.OrdinalIgnoreCase);
            if (!isMin && !string.Equals(_name, "max", StringComparison.OrdinalIgnoreCase))
            {
                // Rewinding to the name's start makes the error report where the name begins.
                pos = _start;
                throw Error("Unknown function '" + _name + "'");
            }
            // At least one argument is needed: in "max()" Sum meets ')' and Primary throws.
            double result = Sum();
            while (Eat(','))
            {
                double value = Sum();
                result = isMin ? Math.Min(result, value) : Math.Max(result, value);
            }
            Expect(')');
            return result;
        }

        private double Lookup(string _name, int _start)
        {
            foreach (Arg arg in args)
            {
                // Ordinal, case-sensitive match; with duplicate keys the first argument wins.
                if (arg.Key == _name) return arg.Value;
            }
            pos = _start;
            throw Error("Unknown name '" + _name + "'");
        }

        private bool Eat(char _c)
        {
            SkipSpaces();
            if (pos < text.Length && text[pos] == _c)
            {
                pos++;
                return true;
            }
            return false;
        }

        private void Expect(char _c)
        {
            if (!Eat(_c)) throw Error("'" + _c + "' expected");
        }

        private void SkipSpaces()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }

        private FormatException Error(string _message)
        {
            return new FormatException(_message + " at position " + pos + " in expression \"" + text + "\"");
        }
    }
}
