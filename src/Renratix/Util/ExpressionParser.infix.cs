/*
 * Converts infix text, in one left-to-right pass using the shunting-yard approach, into the
 * space-separated RPN that ParseRPNToExpression reads. Operand characters are copied straight to
 * the output, while operators, function names and parentheses wait on a stack ordered by
 * Precedence and RightAssociative. lastParsed records the kind of the previous token, which
 * decides whether + or - is a sign, whether ++ is postfix and whether a comma separates arguments.
 * inFunction is pushed at each ( and functionArgStack at each call's (; both are restored at the
 * matching ), so nested calls keep separate argument counts, which are appended as $n to method
 * and varargs names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Renratix.Util.CTL.ExpressionTree;

namespace Renratix.Util {
    public static partial class ExpressionParser {
        /// <summary>
        /// Kinds of the previously read token, held in lastParsed. PartialArgument marks a sign
        /// that has started an operand; while it is set, spaces are not copied, so "- 3" comes out
        /// as -3.
        /// </summary>
        enum InfixParseTokenType {
            None,
            PartialArgument,
            Argument,
            Operator,
            Function,
            Method,
            ParameterSeparator,
        }
        /// <summary>
        /// What the innermost open parenthesis belongs to. None also covers grouping parentheses,
        /// and the bottom entry pushed at the start is never popped.
        /// </summary>
        enum InFunctionType {
            None,
            StaticFunction,
            Method,
        }
        #region Helper methods
        // After a parameter separator, flush the previous parameter's operators before the next one starts
        static void ParameterStart(InfixParseTokenType lastParsed, List<string> operators, StringBuilder outStr) {
            if (lastParsed == InfixParseTokenType.ParameterSeparator) {
                EndInfixParentheses(operators, outStr);
                // The space keeps the previous argument's last token apart from the first
                // character of the next argument.
                outStr.Append(' ');
            }
        }
        /// <summary>
        /// Outputs operators down to the nearest ( but leaves the ( itself on the stack for the
        /// caller to remove; with no ( present, it empties the stack.
        /// </summary>
        static void EndInfixParentheses(List<string> operators, StringBuilder outStr) {
            while (operators.Count > 0 && operators.Peek() != "(") {
                outStr.Append(' ');
                outStr.Append(operators.Pop());
            }
        }

        /// <summary>
        /// Shared with the RPN reader. Any {Type} conversion and the prefix and postfix unary
        /// operators take one operand, ? takes three, and all others take two; a leading minus is
        /// not unary here, because the sign handling turns it into -1 *.
        /// </summary>
        static int OperandCount(string op) {
            if (op.StartsWith("{")) {
                return 1;
            }
            switch (op) {
                case "?":
                    return 3;
                case "!":
                case "~":
                case "#":
                case "++":
                case "+++":
                case "--":
                case "---":
                    return 1;
                default:
                    return 2;
            }
        }
        static bool CanBePostfix(string op) {
            return op == "++" || op == "--";
        }
        /// <summary>
        /// Postfix increments get a third character so the RPN reader can tell them apart from
        /// prefix ones; for example, x++ becomes x +++.
        /// </summary>
        static string PostfixOperator(string prefixOp) {
            switch(prefixOp) {
                case "++":
                    return "+++";
                case "--":
                    return "---";
                default:
                    return prefixOp;
            }
        }
        static string GetBaseFunctionName(string functionName) {
            int genericStart = functionName.IndexOf('<');
            if (genericStart > 0) {
                return functionName.Substring(0, genericStart);
            }

            int dollarIndex = functionName.LastIndexOf('$');
            if (dollarIndex > 0) {
                return functionName.Substring(0, dollarIndex);
            }

            return functionName;
        }

        /// <summary>
        /// Higher numbers bind tighter. Each group adds one and falls through to the next lower
        /// group, so the result counts levels down to the comma: , is 1, assignments 2, ? and : 3,
        /// and so on up to 16 for the unary operators and conversions and 17 for -&gt;, =&gt; and
        /// increments. Valid function names get int.MaxValue, and unknown text gets 0.
        /// </summary>
        static int Precedence(string op) {
            int result = 0;
            // A $method name is ranked the same as the matching @ name would be.
            if (op.StartsWith("$")) {
                op = "@" + op.Substring(1);
            }
            if (EvaluatorFunctions.ValidFunctionName(op)) {
                return int.MaxValue;
            } else if(op.StartsWith("{") && op.EndsWith("}")) {
                // Every {Name} conversion shares the rank of the "{" entry.
                op = "{";
            }

            switch (op) {
                case "->":
                case "=>":
                case "++":
                case "--":
                case "+++":
                case "---":
                    result++;
                    goto case "!";
                case "!":
                case "~":
                case "{":
                case "#":
                    result++;
                    goto case "**";
                case "**":
                    result++;
                    goto case "*";
                case "*":
                case "/":
                case "%":
                    result++;
                    goto case "+";
                case "+":
                case "-":
                    result++;
                    goto case "<<";
                case "<<":
                case ">>":
                    result++;
                    goto case "<";
                case "<":
                case "<=":
                case ">":
                case ">=":
                    result++;
                    goto case "==";
                case "==":
                case "~=":
                case "!=":
                    result++;
                    goto case "&";
                case "&":
                    result++;
                    goto case "^";
                case "^":
                    result++;
                    goto case "|";
                case "|":
                    result++;
                    goto case "&&";
                case "&&":
                    result++;
                    goto case "||";
                case "||":
                    result++;
                    goto case "??";
                case "??":
                    result++;
                    goto case "?";
                case "?":
                case ":":
                    result++;
                    goto case "=";
                case "=":
                case "+=":
                case "-=":
                case "*=":
                case "/=":
                case "&=":
                case "|=":
                case "^=":
                    result++;
                    goto case ",";
                case ",":
                    result++;
                    break;
                default:
                    break;
            }

            return result;
        }
        /// <summary>
        /// Skips the identifier after position i (letters, digits, _ and .) and any following
        /// spaces, then reports whether ( comes next; for "$get (1)" the result is true.
        /// </summary>
        static bool IsMethodCall(string infix, int i) {
            int j = i + 1;
            while (j < infix.Length && (char.IsLetterOrDigit(infix[j]) || infix[j] == '_' || infix[j] == '.')) j++;
            while (j < infix.Length && infix[j] == ' ') j++;
            return j < infix.Length && infix[j] == '(';
        }
        /// <summary>
        /// The postfix spellings are produced only by PostfixOperator. Rejecting them when read
        /// from the text makes the longest match for +++ stop at ++.
        /// </summary>
        static bool ExplicitlyInvalidInfixOp(string op) {
            return op == "+++" || op == "---";
        }
        /// <summary>
        /// Right-associative operators, including the prefix unary ones and conversions, do not pop
        /// an operator of equal rank that is already waiting. For example, 2 ** 3 ** 2 becomes 2 3
        /// 2 ** **.
        /// </summary>
        static bool RightAssociative(string op) {
            return op == "**" ||
                   op == "=" || op == "+=" || op == "-=" || op == "*=" || op == "/=" || op == "&=" || op == "|=" || op == "^=" ||
                   op == "?" || op == ":" ||
                   op == "!" || op == "~" || op == "??" ||
                   op == "++" || op == "--" ||
                   (op.StartsWith("{") && op.EndsWith("}"));

        }

        /// <summary>
        /// True when the waiting operator test must be output before cur is pushed: either it binds
        /// tighter, or it binds equally and cur is left-associative. A waiting function name,
        /// ranked int.MaxValue, is output ahead of any operator of lower rank.
        /// </summary>
        static bool ShouldEvaluateFirst(string cur, string test) {
            int testPrecedence = Precedence(test);
            int curPrecedence = Precedence(cur);
            if (curPrecedence < testPrecedence) {
                return true;
            } else if (testPrecedence == curPrecedence) {
                return !RightAssociative(cur);
            }

            return false;
        }
        /// <summary>
        /// Only text with a nonzero rank is accepted, excluding the postfix spellings.
        /// </summary>
        static bool IsValidOp(string op) {
            return Precedence(op) != 0 && !ExplicitlyInvalidInfixOp(op);
        }
        static bool CanBeValidOp(string op) {
            // Operators can only be identified one character at a time (at the "frontier")
            // We need to go from 1 character to maximum-length and then stop
            // If we get to a 2-character operator fault that wasn't found, we need to stop because that means it's invalid
            if(op.Length < 2) {
                // Single characters always allow the match to grow, so longer operators can be
                // tried.
                return true;
            }
            // Function, method and conversion names keep growing until a character other than a
            // letter, digit, _ or . appears; for @max(1) the scan stops at (. Any other operator
            // stops at its first invalid prefix of two or more characters.
            if (op.StartsWith("@") || op.StartsWith("$") || op.StartsWith("{")) {
                bool first = true;
                foreach(var c in op) {
                    if (!first && !char.IsLetterOrDigit(c) && c != '_' && c != '.') {
                        return false;
                    }
                    first = false;
                }
                return true;
            }
            return false;
        }
        #endregion

        #region Meat of the class
        /// <summary>
        /// Numbers, names and $context values are never split into tokens here, because their
        /// characters are copied one by one. Example: "1 + 2 * 3" yields "1 2 3 * +", because *
        /// outranks the waiting + and is pushed above it. The output's runs of spaces are collapsed
        /// and the result is trimmed.
        /// </summary>
        public static string ParseInfixToRPN(string infix, bool logErrors = true) {
            StringBuilder outStr = new StringBuilder();
            List<string> operators = new List<string>();
            List<InFunctionType> inFunction = new List<InFunctionType>();
            List<int> functionArgStack = new List<int>();
            int functionArgCount = 0;

            inFunction.Push(InFunctionType.None);
            InfixParseTokenType lastParsed = InfixParseTokenType.None;
            int len = infix.Length;
            for (int i = 0; i < len; i++) {
                char current = infix[i];
                switch (current) {
                    case ',':
                        // Inside a call, a comma right after an argument only increments the
                        // count. That argument's operators stay on the stack until ParameterStart
                        // outputs them when the next argument begins; anywhere else, , is the
                        // comma operator.
                        if (lastParsed == InfixParseTokenType.Argument && inFunction.Peek() != InFunctionType.None) {
                            lastParsed = InfixParseTokenType.ParameterSeparator;
                            functionArgCount++;
                            continue;
                        }
                        goto case '!';
                    case '+':
                    case '-':
                        // A doubled + or - is an increment or decrement and is handled as an
                        // operator.
                        if (i < len - 1 && infix[i + 1] == current) {
                            goto case '!';
                        }
                        // After an operator, a call name, an opening parenthesis, a separator or
                        // at the start, + or - is a sign. It is normally copied as the first
                        // character of the following operand, and the RPN reader splits it off
                        // again, so 2 * -x becomes 2 -x *.
                        if (lastParsed == InfixParseTokenType.Operator ||
                            lastParsed == InfixParseTokenType.Function || lastParsed == InfixParseTokenType.Method ||
                            lastParsed == InfixParseTokenType.ParameterSeparator ||
                            lastParsed == InfixParseTokenType.None) {
                            int next = i + 1;
                            while (next < len && infix[next] == ' ') next++;
                            // A sign before "(" or "@f" can't join a token: "-" becomes "-1 *",
                            // pushed without popping so that it binds to that operand alone.
                            if (next < len && (infix[next] == '(' || infix[next] == '@')) {
                                ParameterStart(lastParsed, operators, outStr);
                                // A + before ( or @ is simply dropped, since it changes nothing.
                                if (current == '-') {
                                    outStr.Append(" -1 ");
                                    operators.Push("*");
                                    lastParsed = InfixParseTokenType.Operator;
                                }
                                continue;
                            }
                            goto default;
                        }
                        goto case '%';
                    case '@':
                    case '$':
                    case '!':
                    case '#':
                    case '{':
                    case '~':
                        // "$" starts a method only after an operator, in practice "=>", and when
                        // "(" follows its name; otherwise it is kept as part of a context-value name.
                        if (current == '$' && (lastParsed != InfixParseTokenType.Operator || !IsMethodCall(infix, i))) {
                            goto default;
                        }

                        ParameterStart(lastParsed, operators, outStr);

                        goto case '%';
                    case '%':
                    case '&':
                    case '*':
                    case '/':
                    case ':':
                    case '<':
                    case '=':
                    case '>':
                    case '?':
                    case '^':
                    case '|':
                        // previous is kept so that a ++ or -- directly after an argument can be
                        // recognised as postfix.
                        InfixParseTokenType previous = lastParsed;
                        if (current == '@') {
                            lastParsed = InfixParseTokenType.Function;
                        } else if (current == '$') {
                            lastParsed = InfixParseTokenType.Method;
                        } else {
                            lastParsed = InfixParseTokenType.Operator;
                        }
                        string op = current.ToString();
                        // Find best possible (i.e. longest) match
                        for (int j = 2; j <= len - i; j++) {
                            string tmp = infix.Substring(i, j);
                            if (IsValidOp(tmp)) {
                                op = tmp;
                            } else if(!CanBeValidOp(tmp)) {
                                break;
                            }
                        }
                        i += op.Length - 1;

                        // Handle precedence while parsing single-pass
                        while (operators.Count > 0 && ShouldEvaluateFirst(op, operators.Peek())) {
                            outStr.Append(' ');
                            outStr.Append(operators.Pop());
                        }

                        // Single-operand operator (e.g. ! or #)
                        bool unary = (OperandCount(op) == 1);
                        // A ++ or -- directly after an argument is postfix. It is renamed, and
                        // lastParsed stays Argument, so a following + or - is read as binary.
                        if(unary && CanBePostfix(op) && previous == InfixParseTokenType.Argument) {
                            op = PostfixOperator(op);
                            lastParsed = InfixParseTokenType.Argument;
                        }

                        outStr.Append(' ');
                        // Function and method names are pushed like operators and wait on the
                        // stack until their closing parenthesis.
                        operators.Push(op);
                        continue;
                    case '(':
                        // The kind of the token before ( separates a call from a grouping. A call
                        // saves the enclosing call's argument count and starts a new count at
                        // zero.
                        ParameterStart(lastParsed, operators, outStr);
                        bool pushStack = false;
                        switch (lastParsed) {
                            case InfixParseTokenType.Function:
                                inFunction.Push(InFunctionType.StaticFunction);
                                pushStack = true;
                                break;
                            case InfixParseTokenType.Method:
                                inFunction.Push(InFunctionType.Method);
                                pushStack = true;
                                break;
                            default:
                                inFunction.Push(InFunctionType.None);
                                break;
                        }
                        if (pushStack) {
                            functionArgStack.Push(functionArgCount);
                            functionArgCount = 0;
                        }
                        // None makes a following + or - a sign and a following , the comma
                        // operator.
                        lastParsed = InfixParseTokenType.None;
                        operators.Push(current.ToString());
                        break;
                    case ')':
                        // The last argument has no trailing comma, so it is counted here. An empty
                        // call such as @f() keeps a count of 0, because lastParsed is still None
                        // from the (.
                        if(inFunction.Peek() != InFunctionType.None && lastParsed == InfixParseTokenType.Argument) {
                            functionArgCount++;
                        }
                        lastParsed = InfixParseTokenType.Argument;
                        EndInfixParentheses(operators, outStr);
                        if (operators.Count > 0) {
                            operators.Pop();
                        }

                        // If this ) closes a call, the name waiting under the ( is output.
                        // Methods, and functions flagged varargs, get $count appended so the RPN
                        // reader knows how many operands to pop; for a varargs @f, @f(1, 2) ends
                        // as 1 2 @f$2. An unknown static function is still output, with a warning.
                        if (operators.Count > 0 && inFunction.Peek() != InFunctionType.None) {
                            outStr.Append(' ');
                            var func = operators.Pop();
                            outStr.Append(func);
                            var type = inFunction.Peek();

                            func = GetBaseFunctionName(func);

                            if (type == InFunctionType.StaticFunction && !EvaluatorFunctions.HasFunction(func)) {
                                if (logErrors) Log.W("Function can't be found: " + func);
                            } else if (type == InFunctionType.Method || EvaluatorFunctions.GetFunctionProperties(func).Varargs) {
                                outStr.Append('$');
                                outStr.Append(functionArgCount);
                            }

                            functionArgCount = functionArgStack.Pop();
                        }
                        // The bottom None entry is kept, so the Peek calls on inFunction always
                        // have an entry to read.
                        if (inFunction.Count > 1) {
                            inFunction.Pop();
                        }
                        continue;
                    // Spaces are copied to keep tokens apart, except directly after a sign, which
                    // must stay attached to its operand.
                    case ' ':
                        if (lastParsed != InfixParseTokenType.PartialArgument)
                            outStr.Append(' ');
                        continue;
                    case '"':
                        // The closing quote is the next " not preceded by a backslash. An
                        // unterminated string takes the rest of the input and ends the loop.
                        ParameterStart(lastParsed, operators, outStr);
                        lastParsed = InfixParseTokenType.Argument;
                        // Read until next \"
                        int startIndex = i;
                        string outValue = null;
                        while (true) {
                            startIndex = infix.IndexOf('"', startIndex + 1);
                            if (startIndex == -1) {
                                outValue = infix.Substring(i + 1);
                                i = len;
                                break;
                            } else if (infix[startIndex - 1] != '\\') {
                                outValue = infix.Substring(i + 1, startIndex - i - 1);
                                i = startIndex;
                                break;
                            }
                        }
                        // Unescape double-quotes
                        outValue = outValue.Replace("\\\"", "\"");
                        // The content is percent-encoded so that spaces and operator characters
                        // inside it reach the RPN reader as one token, which is unescaped there;
                        // for example, "a b" is output as "a%20b".
                        outStr.Append('"');
                        outStr.Append(Uri.EscapeDataString(outValue));
                        outStr.Append('"');
                        break;
                    default: // nums and vars
                        // Digits, letters, ., _, a sign and any character not handled above are
                        // copied one at a time, so a multi-character operand is built up across
                        // iterations.
                        ParameterStart(lastParsed, operators, outStr);
                        lastParsed = (current == '-' || current == '+') ?
                                        InfixParseTokenType.PartialArgument :
                                        InfixParseTokenType.Argument;
                        outStr.Append(current);
                        break;
                }
            }
            // Operators still waiting when the text ends are output from the top of the stack
            // down.
            while (operators.Count > 0) {
                outStr.Append(' ');
                outStr.Append(operators.Pop());
            }
            // Colon is unused
            outStr.Replace(":", " ");
            // Double spaces are collapsed repeatedly until the length stops changing; four spaces
            // become two, then one.
            int prevLength = outStr.Length;
            int lastLength = prevLength + 1;
            while (prevLength != lastLength) {
                lastLength = prevLength;
                prevLength = outStr.Replace("  ", " ").Length;
            }
            return outStr.ToString().Trim();
        }
        #endregion
    }
}
