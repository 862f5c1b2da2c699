// Part of the NVelocity stand-in: a plain reader and renderer for the subset of Velocity that code
// templates use, and no more. It knows $name, $!name, ${name}, property chains and no-argument
// method calls (names matched ignoring case), #foreach($x in $list) with $velocityCount,
// #if / #elseif / #else / #end on truth, !, ==, !=, && and || with string and number literals,
// #set, and ## and #* *# comments. A reference that does not resolve is written as it stands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using NVelocity.Context;

namespace NVelocity.Runtime
{
    internal class TemplateParser
    {
        private readonly string _Text;
        private int _Position;
        private bool _StopAlone;

        private TemplateParser(string text)
        {
            _Text = text;
        }

        public static Action<IContext, TextWriter> Parse(string text)
        {
            TemplateParser parser = new TemplateParser(text);
            string stop;
            Action<IContext, TextWriter> body = parser.ParseBlock(out stop);

            if (stop != null)
            {
                // Template syntax errors, this one included, throw InvalidOperationException here,
                // where NVelocity reports them with its ParseErrorException.
                throw new InvalidOperationException("#" + stop + " without #if or #foreach at " + parser._Position);
            }

            return body;
        }

        #region Blocks

        /// <summary>
        /// Reads text, references and directives up to an #end, #else or #elseif (named in stop)
        /// or to the end of the text (stop null).
        /// </summary>
        private Action<IContext, TextWriter> ParseBlock(out string stop)
        {
            List<Action<IContext, TextWriter>> parts = new List<Action<IContext, TextWriter>>();
            StringBuilder text = new StringBuilder();
            stop = null;

            while (_Position < _Text.Length)
            {
                char c = _Text[_Position];

                if (c == '#' && At("##"))
                {
                    int end = _Text.IndexOf('\n', _Position);
                    _Position = end < 0 ? _Text.Length : end + 1;
                    continue;
                }

                if (c == '#' && At("#*"))
                {
                    int end = _Text.IndexOf("*#", _Position + 2, StringComparison.Ordinal);
                    _Position = end < 0 ? _Text.Length : end + 2;
                    continue;
                }

                string directive = c == '#' ? ReadDirectiveName() : null;

                if (directive != null)
                {
                    // A directive alone on its line takes the whole line with it.
                    bool alone = LineIsBlankBefore(_Position);
                    if (alone)
                    {
                        while (text.Length > 0 && (text[text.Length - 1] == ' ' || text[text.Length - 1] == '\t'))
                        {
                            text.Length--;
                        }
                    }

                    AddText(parts, text);
                    _Position += directive.Length + (_Text[_Position + 1] == '{' ? 3 : 1);

                    if (directive == "end" || directive == "else" || directive == "elseif")
                    {
                        stop = directive;
                        _StopAlone = alone;

                        if (directive != "elseif")
                        {
                            EndDirective(alone);
                        }

                        break;
                    }

                    parts.Add(directive == "if" ? ParseIf(alone) : directive == "foreach" ? ParseForeach(alone) : ParseSet(alone));
                    continue;
                }

                // Backslash escapes are not read: a backslash is written as text and the $ or #
                // after it is handled as usual, unlike Velocity, which lets a backslash escape
                // references and directives.
                if (c == '$')
                {
                    int start = _Position;
                    Action<IContext, TextWriter> reference = ParseReferenceOutput();

                    if (reference != null)
                    {
                        AddText(parts, text);
                        parts.Add(reference);
                        continue;
                    }

                    _Position = start;
                }

                text.Append(c);
                _Position++;
            }

            AddText(parts, text);
            Action<IContext, TextWriter>[] all = parts.ToArray();

            return (context, writer) =>
            {
                foreach (Action<IContext, TextWriter> part in all)
                {
                    part(context, writer);
                }
            };
        }

        private Action<IContext, TextWriter> ParseIf(bool alone)
        {
            List<Func<IContext, object>> conditions = new List<Func<IContext, object>>();
            List<Action<IContext, TextWriter>> bodies = new List<Action<IContext, TextWriter>>();
            Action<IContext, TextWriter> otherwise = null;
            bool inElse = false;

            conditions.Add(ParseArguments(ParseExpression));
            EndDirective(alone);

            while (true)
            {
                string stop;
                Action<IContext, TextWriter> body = ParseBlock(out stop);

                if (inElse)
                {
                    otherwise = body;
                }
                else
                {
                    bodies.Add(body);
                }

                if (stop == "elseif")
                {
                    conditions.Add(ParseArguments(ParseExpression));
                    EndDirective(_StopAlone);
                }
                else if (stop == "else")
                {
                    inElse = true;
                }
                else if (stop == "end")
                {
                    break;
                }
                else
                {
                    throw new InvalidOperationException("#if without #end");
                }
            }

            return (context, writer) =>
            {
                for (int i = 0; i < conditions.Count; i++)
                {
                    if (IsTrue(conditions[i](context)))
                    {
                        bodies[i](context, writer);
                        return;
                    }
                }

                if (otherwise != null)
                {
                    otherwise(context, writer);
                }
            };
        }

        private Action<IContext, TextWriter> ParseForeach(bool alone)
        {
            string name = null;
            Func<IContext, object> list = ParseArguments(() =>
            {
                Expect('$');
                name = ReadIdentifier();
                SkipSpaces();
                if (!At("in"))
                {
                    throw new InvalidOperationException("#foreach needs 'in' at " + _Position);
                }
                _Position += 2;
                return ParseExpression();
            });
            EndDirective(alone);

            string stop;
            Action<IContext, TextWriter> body = ParseBlock(out stop);

            if (stop != "end")
            {
                throw new InvalidOperationException("#foreach without #end");
            }

            return (context, writer) =>
            {
                IEnumerable items = list(context) as IEnumerable;

                if (items == null || items is string)
                {
                    return;
                }

                object oldItem = context.Get(name);
                object oldCount = context.Get("velocityCount");
                int count = 0;

                foreach (object item in items)
                {
                    context.Put(name, item);
                    context.Put("velocityCount", ++count);
                    body(context, writer);
                }

                context.Put(name, oldItem);
                context.Put("velocityCount", oldCount);
            };
        }

        private Action<IContext, TextWriter> ParseSet(bool alone)
        {
            string name = null;
            Func<IContext, object> value = ParseArguments(() =>
            {
                Expect('$');
                name = ReadIdentifier();
                Expect('=');
                return ParseExpression();
            });
            EndDirective(alone);

            // A null value is put into the context as it is, whereas Velocity by default leaves
            // the variable with its old value when the right-hand side of #set is null.
            return (context, writer) => context.Put(name, value(context));
        }

        #endregion

        #region References

        /// <summary>
        /// Reads $name, $!name, ${name} or $!{name} with its chain; null when no name follows the $.
        /// </summary>
        private Action<IContext, TextWriter> ParseReferenceOutput()
        {
            int start = _Position;
            _Position++;
            bool quiet = TryRead('!');
            bool braced = TryRead('{');

            if (_Position >= _Text.Length || !IsIdentifierStart(_Text[_Position]))
            {
                return null;
            }

            Func<IContext, object> reference = ParseChain();

            if (braced && !TryRead('}'))
            {
                return null;
            }

            string original = _Text.Substring(start, _Position - start);

            return (context, writer) =>
            {
                object value = reference(context);
                writer.Write(value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : quiet ? "" : original);
            };
        }

        /// <summary>
        /// The name and its .property and .method() steps; null as soon as a step does not resolve.
        /// </summary>
        private Func<IContext, object> ParseChain()
        {
            string root = ReadIdentifier();
            List<KeyValuePair<string, bool>> steps = new List<KeyValuePair<string, bool>>();

            while (_Position + 1 < _Text.Length && _Text[_Position] == '.' && IsIdentifierStart(_Text[_Position + 1]))
            {
                _Position++;
                string step = ReadIdentifier();
                // Only an empty argument list is read as a call. In written text, $a.b("x") takes
                // b as a property and writes ("x") as plain text; inside a directive the
                // parenthesis makes the parse throw. Velocity instead calls the method with the
                // arguments.
                bool call = At("()");

                if (call)
                {
                    _Position += 2;
                }

                steps.Add(new KeyValuePair<string, bool>(step, call));
            }

            return context =>
            {
                object value = context.Get(root);

                foreach (KeyValuePair<string, bool> step in steps)
                {
                    if (value == null)
                    {
                        return null;
                    }

                    value = step.Value ? CallMethod(value, step.Key) : GetProperty(value, step.Key);
                }

                return value;
            };
        }

        private static object GetProperty(object target, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;
            PropertyInfo property = target.GetType().GetProperty(name, flags, null, null, Type.EmptyTypes, null);

            if (property != null)
            {
                return property.GetValue(target, null);
            }

            IDictionary dictionary = target as IDictionary;
            if (dictionary != null && dictionary.Contains(name))
            {
                return dictionary[name];
            }

            return CallMethod(target, "get" + name);
        }

        private static object CallMethod(object target, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;
            MethodInfo method = target.GetType().GetMethod(name, flags, null, Type.EmptyTypes, null);

            return method != null ? method.Invoke(target, null) : null;
        }

        #endregion

        #region Expressions

        private Func<IContext, object> ParseArguments(Func<Func<IContext, object>> inside)
        {
            Expect('(');
            Func<IContext, object> result = inside();
            Expect(')');
            return result;
        }

        private Func<IContext, object> ParseExpression()
        {
            Func<IContext, object> left = ParseAnd();

            while (TryReadOperator("||"))
            {
                Func<IContext, object> l = left, right = ParseAnd();
                left = context => IsTrue(l(context)) || IsTrue(right(context));
            }

            return left;
        }

        private Func<IContext, object> ParseAnd()
        {
            Func<IContext, object> left = ParseUnary();

            while (TryReadOperator("&&"))
            {
                Func<IContext, object> l = left, right = ParseUnary();
                left = context => IsTrue(l(context)) && IsTrue(right(context));
            }

            return left;
        }

        /// <summary>
        /// The only operators known are !, == and !=, plus the &amp;&amp; and || handled above.
        /// Velocity's &lt;, &gt;, &lt;=, &gt;= and arithmetic operators make the next Expect throw,
        /// and list or range literals in brackets make ReadIdentifier throw.
        /// </summary>
        private Func<IContext, object> ParseUnary()
        {
            if (TryReadOperator("!"))
            {
                Func<IContext, object> operand = ParseUnary();
                return context => !IsTrue(operand(context));
            }

            Func<IContext, object> left = ParsePrimary();

            if (TryReadOperator("=="))
            {
                Func<IContext, object> right = ParsePrimary();
                return context => AreEqual(left(context), right(context));
            }

            if (TryReadOperator("!="))
            {
                Func<IContext, object> right = ParsePrimary();
                return context => !AreEqual(left(context), right(context));
            }

            return left;
        }

        private Func<IContext, object> ParsePrimary()
        {
            SkipSpaces();

            if (_Position >= _Text.Length)
            {
                throw new InvalidOperationException("Expression expected at the end of the template");
            }

            char c = _Text[_Position];

            if (c == '(')
            {
                return ParseArguments(ParseExpression);
            }

            if (c == '"' || c == '\'')
            {
                int end = _Text.IndexOf(c, _Position + 1);
                if (end < 0)
                {
                    throw new InvalidOperationException("Unclosed string at " + _Position);
                }

                string literal = _Text.Substring(_Position + 1, end - _Position - 1);
                _Position = end + 1;

                if (c == '\'' || literal.IndexOf('$') < 0)
                {
                    return context => literal;
                }

                // Double-quoted strings are rendered, as Velocity does.
                Action<IContext, TextWriter> render = Parse(literal);
                return context =>
                {
                    StringWriter writer = new StringWriter();
                    render(context, writer);
                    return writer.ToString();
                };
            }

            if (char.IsDigit(c) || c == '-')
            {
                int start = _Position++;
                while (_Position < _Text.Length && (char.IsDigit(_Text[_Position]) || _Text[_Position] == '.'))
                {
                    _Position++;
                }

                object number = decimal.Parse(_Text.Substring(start, _Position - start), CultureInfo.InvariantCulture);
                return context => number;
            }

            if (c == '$')
            {
                _Position++;
                bool braced = TryRead('{');
                Func<IContext, object> reference = ParseChain();
                if (braced)
                {
                    Expect('}');
                }
                return reference;
            }

            string word = ReadIdentifier();
            if (word == "true" || word == "false")
            {
                bool value = word == "true";
                return context => value;
            }

            throw new InvalidOperationException("Unexpected '" + word + "' at " + _Position);
        }

        /// <summary>
        /// Velocity's truth: null and false are false, everything else is true.
        /// </summary>
        private static bool IsTrue(object value)
        {
            return value is bool ? (bool) value : value != null;
        }

        private static bool AreEqual(object left, object right)
        {
            if (left == null || right == null)
            {
                return left == right;
            }

            if (IsNumber(left) && IsNumber(right))
            {
                return Convert.ToDecimal(left, CultureInfo.InvariantCulture) == Convert.ToDecimal(right, CultureInfo.InvariantCulture);
            }

            if (left is bool || right is bool)
            {
                return string.Equals(left.ToString(), right.ToString(), StringComparison.OrdinalIgnoreCase);
            }

            return Convert.ToString(left, CultureInfo.InvariantCulture) == Convert.ToString(right, CultureInfo.InvariantCulture);
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is byte || value is decimal || value is double || value is float;
        }

        #endregion

        #region Scanning

        /// <summary>
        /// Only these six directives are recognised, as #name or #{name}. #parse, #include, #macro
        /// and #stop are written out as plain text instead of being run as Velocity runs them.
        /// </summary>
        private static readonly string[] _Directives = { "foreach", "elseif", "else", "end", "if", "set" };

        /// <summary>
        /// The directive at the current '#', as #name or #{name}; null for any other '#'.
        /// </summary>
        private string ReadDirectiveName()
        {
            bool braced = At("#{");
            int start = _Position + (braced ? 2 : 1);

            foreach (string name in _Directives)
            {
                if (string.CompareOrdinal(_Text, start, name, 0, name.Length) != 0)
                {
                    continue;
                }

                int after = start + name.Length;

                if (braced)
                {
                    if (after < _Text.Length && _Text[after] == '}')
                    {
                        return name;
                    }
                }
                else if (after >= _Text.Length || !char.IsLetterOrDigit(_Text[after]))
                {
                    return name;
                }
            }

            return null;
        }

        private bool LineIsBlankBefore(int position)
        {
            for (int i = position - 1; i >= 0 && _Text[i] != '\n'; i--)
            {
                if (_Text[i] != ' ' && _Text[i] != '\t')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// After a directive alone on its line, the rest of the line and its newline are dropped.
        /// </summary>
        private void EndDirective(bool alone)
        {
            if (!alone)
            {
                return;
            }

            int i = _Position;
            while (i < _Text.Length && (_Text[i] == ' ' || _Text[i] == '\t' || _Text[i] == '\r'))
            {
                i++;
            }

            if (i >= _Text.Length || _Text[i] == '\n')
            {
                _Position = Math.Min(i + 1, _Text.Length);
            }
        }

        private static void AddText(List<Action<IContext, TextWriter>> parts, StringBuilder text)
        {
            if (text.Length > 0)
            {
                string value = text.ToString();
                parts.Add((context, writer) => writer.Write(value));
                text.Length = 0;
            }
        }

        private static bool IsIdentifierStart(char c)
        {
            return char.IsLetter(c) || c == '_';
        }

        private string ReadIdentifier()
        {
            SkipSpaces();
            int start = _Position;

            while (_Position < _Text.Length && (char.IsLetterOrDigit(_Text[_Position]) || _Text[_Position] == '_'))
            {
                _Position++;
            }

            if (start == _Position)
            {
                throw new InvalidOperationException("Name expected at " + _Position);
            }

            return _Text.Substring(start, _Position - start);
        }

        private bool At(string token)
        {
            return string.CompareOrdinal(_Text, _Position, token, 0, token.Length) == 0;
        }

        private bool TryRead(char c)
        {
            if (_Position < _Text.Length && _Text[_Position] == c)
            {
                _Position++;
                return true;
            }

            return false;
        }

        private bool TryReadOperator(string token)
        {
            SkipSpaces();

            // "!" must not take the first character of "!=".
            if (At(token) && !(token == "!" && At("!=")))
            {
                _Position += token.Length;
                return true;
            }

            return false;
        }

        private void Expect(char c)
        {
            SkipSpaces();

            if (!TryRead(c))
            {
                throw new InvalidOperationException("'" + c + "' expected at " + _Position);
            }
        }

        private void SkipSpaces()
        {
            while (_Position < _Text.Length && char.IsWhiteSpace(_Text[_Position]))
            {
                _Position++;
            }
        }

        #endregion
    }
}
