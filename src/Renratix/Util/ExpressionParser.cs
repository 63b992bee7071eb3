/*
 * Turns expression text into evaluator trees in two stages: ParseInfixToRPN rewrites infix text as
 * space-separated RPN, and the private three-argument ParseRPNToExpression walks those tokens with
 * a stack of IEvaluatorExpression nodes. It pushes leaves for numbers, strings, variables and
 * context values, and replaces top entries with operator, function or method nodes. The public
 * overloads differ in three ways: whether the result is typed to T or left as object, whether the
 * caller gets the tree or its GetValue delegate, and whether secure mode is set, which turns
 * whole-number literals into SecureConstantExpression nodes. Operators are resolved by operand
 * type, type-agnostic forms first, then double/double, string/string or double-only unary.
 * Failures are logged only when logErrors is true; the untyped path then returns null and the
 * typed path returns a DefaultExpression<T>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Renratix.Util.CTL.ExpressionTree;
using System.Reflection;

namespace Renratix.Util {
    // https://en.wikipedia.org/wiki/Shunting-yard_algorithm#The_algorithm_in_detail
    public static partial class ExpressionParser {
        #region Meat of the class
        // Parse an expression of unknown return type
        public static EvaluatorFunc<T> ParseInfixToFunction<T>(string infixExpression, out bool isConstant, bool logErrors = false) {
            // Both passes get the same logErrors flag, so they log or stay silent together; text
            // that the infix pass cannot make sense of surfaces as a failure in the RPN pass.
            string rpnExpr = ParseInfixToRPN(infixExpression, logErrors);
            return ParseRPNToFunction<T>(rpnExpression: rpnExpr, isConstant: out isConstant, logErrors: logErrors);
        }
        /// <summary>
        /// Declared as an extension on string, so it can be called as
        /// text.ParseInfixToSecureFunction&lt;T&gt;(out c); otherwise it matches
        /// ParseInfixToFunction&lt;T&gt; with secure mode on.
        /// </summary>
        public static EvaluatorFunc<T> ParseInfixToSecureFunction<T>(this string infixExpression, out bool isConstant, bool logErrors = false) {
            string rpnExpr = ParseInfixToRPN(infixExpression, logErrors);
            return ParseRPNToSecureFunction<T>(rpnExpression: rpnExpr, isConstant: out isConstant, logErrors: logErrors);
        }
        /// <summary>
        /// isConstant is false whenever no tree is built; otherwise it copies the tree's IsConstant
        /// flag, so the caller learns this without keeping the tree.
        /// </summary>
        public static EvaluatorFunc<T> ParseRPNToFunction<T>(string rpnExpression, out bool isConstant, bool logErrors = false) {
            IEvaluatorExpression<T> exp = ParseRPNToExpression<T>(rpnExpression, logErrors);
            if (exp == null) {
                isConstant = false;
                return null;
            }
            isConstant = exp.IsConstant;
            // The delegate is bound to the tree instance through its GetValue method, so the tree
            // lives as long as the delegate is referenced.
            return exp.GetValue;
        }
        /// <summary>
        /// Same as ParseRPNToFunction&lt;T&gt;, except that whole-number literals are built as
        /// secure constants.
        /// </summary>
        public static EvaluatorFunc<T> ParseRPNToSecureFunction<T>(string rpnExpression, out bool isConstant, bool logErrors = false) {
            IEvaluatorExpression<T> exp = ParseRPNToSecureExpression<T>(rpnExpression, logErrors);
            if (exp == null) {
                isConstant = false;
                return null;
            }
            isConstant = exp.IsConstant;
            return exp.GetValue;
        }

        // Parse an expression, but assume the return type is an object instead of one specific type
        public static EvaluatorFunc<object> ParseInfixToFunction(string infixExpression, out bool isConstant, bool logErrors = false) {
            // Object variant: the untyped tree is used as is, with no check of its return type, so
            // any valid expression is accepted.
            string rpnExpr = ParseInfixToRPN(infixExpression, logErrors);
            return ParseRPNToFunction(rpnExpression: rpnExpr, isConstant: out isConstant, logErrors: logErrors);
        }
        public static EvaluatorFunc<object> ParseInfixToSecureFunction(string infixExpression, out bool isConstant, bool logErrors = false) {
            string rpnExpr = ParseInfixToRPN(infixExpression, logErrors);
            return ParseRPNToSecureFunction(rpnExpression: rpnExpr, isConstant: out isConstant, logErrors: logErrors);
        }
        /// <summary>
        /// Unlike the typed variant, a failed parse reaches the null branch here, since the untyped
        /// ParseRPNToExpression returns null on failure.
        /// </summary>
        public static EvaluatorFunc<object> ParseRPNToFunction(string rpnExpression, out bool isConstant, bool logErrors = false) {
            IEvaluatorExpression exp = ParseRPNToExpression(rpnExpression, logErrors);
            if (exp == null) {
                isConstant = false;
                return null;
            }
            isConstant = exp.IsConstant;
            return exp.GetValue;
        }
        public static EvaluatorFunc<object> ParseRPNToSecureFunction(string rpnExpression, out bool isConstant, bool logErrors = false) {
            IEvaluatorExpression exp = ParseRPNToSecureExpression(rpnExpression, logErrors);
            if (exp == null) {
                isConstant = false;
                return null;
            }
            isConstant = exp.IsConstant;
            return exp.GetValue;
        }

        // Parse an expression of unknown return type
        public static IEvaluatorExpression<T> ParseInfixToExpression<T>(string infixExpression, bool logErrors = false) {
            string rpnExpr = ParseInfixToRPN(infixExpression, logErrors);
            return ParseRPNToExpression<T>(rpnExpression: rpnExpr, logErrors: logErrors);
        }
        public static IEvaluatorExpression<T> ParseInfixToSecureExpression<T>(string infixExpression, bool logErrors = false) {
            string rpnExpr = ParseInfixToRPN(infixExpression, logErrors);
            return ParseRPNToSecureExpression<T>(rpnExpression: rpnExpr, logErrors: logErrors);
        }
        /// <summary>
        /// Forwards to the private three-argument overload with secure set to false; the only
        /// difference from ParseRPNToSecureExpression&lt;T&gt; is that flag.
        /// </summary>
        public static IEvaluatorExpression<T> ParseRPNToExpression<T>(string rpnExpression, bool logErrors = false) {
            return ParseRPNToExpression<T>(rpnExpression, logErrors, false);
        }
        public static IEvaluatorExpression<T> ParseRPNToSecureExpression<T>(string rpnExpression, bool logErrors = false) {
            return ParseRPNToExpression<T>(rpnExpression, logErrors, true);
        }

        // Parse an expression, but assume the return type is an object instead of one specific type
        public static IEvaluatorExpression ParseInfixToExpression(string infixExpression, bool logErrors = false) {
            // Returns null on any failure, in either the infix pass or the RPN pass.
            string rpnExpr = ParseInfixToRPN(infixExpression, logErrors);
            return ParseRPNToExpression(rpnExpression: rpnExpr, logErrors: logErrors);
        }
        public static IEvaluatorExpression ParseInfixToSecureExpression(string infixExpression, bool logErrors = false) {
            string rpnExpr = ParseInfixToRPN(infixExpression, logErrors);
            return ParseRPNToSecureExpression(rpnExpression: rpnExpr, logErrors: logErrors);
        }
        /// <summary>
        /// Forwards to the three-argument overload in the Parse Expression region, with secure set
        /// to false.
        /// </summary>
        public static IEvaluatorExpression ParseRPNToExpression(string rpnExpression, bool logErrors = false) {
            return ParseRPNToExpression(rpnExpression, logErrors, false);
        }
        public static IEvaluatorExpression ParseRPNToSecureExpression(string rpnExpression, bool logErrors = false) {
            return ParseRPNToExpression(rpnExpression, logErrors, true);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Thin factories that let the compiler infer the node's type arguments from a lambda and
        /// the operand types. The constant flag defaults to true and is passed unchanged to the
        /// node's constructor.
        /// </summary>
        static UnaryExpression<TArg, TResult> CreateUnaryExpression<TArg, TResult>(Func<TArg, TResult> function,
                                                                                    IEvaluatorExpression<TArg> argA,
                                                                                    bool constant = true) {
            return new UnaryExpression<TArg, TResult>(function, argA, constant);
        }
        static BinaryExpression<TArg1, TArg2, TResult> CreateBinaryExpression<TArg1, TArg2, TResult>(Func<TArg1, TArg2, TResult> function,
                                                                                         IEvaluatorExpression<TArg1> argA, IEvaluatorExpression<TArg2> argB,
                                                                                         bool constant = true) {
            return new BinaryExpression<TArg1, TArg2, TResult>(function, argA, argB, constant);
        }
        static TernaryExpression<TArg1, TArg2, TArg3, TResult> CreateTernaryExpression<TArg1, TArg2, TArg3, TResult>(Func<TArg1, TArg2, TArg3, TResult> function,
                                                                                         IEvaluatorExpression<TArg1> argA, IEvaluatorExpression<TArg2> argB,
                                                                                         IEvaluatorExpression<TArg3> argC,
                                                                                         bool constant = true) {
            return new TernaryExpression<TArg1, TArg2, TArg3, TResult>(function, argA, argB, argC, constant);
        }
        /// <summary>
        /// Builds the node for plain assignment. The left operand must implement IEvaluatorAssignee
        /// and accept the right operand; otherwise null is returned, with a warning when logErrors
        /// is set.
        /// </summary>
        static IEvaluatorExpression CreateAssignmentExpression(IEvaluatorExpression argA, IEvaluatorExpression argB, bool logErrors) {
            if (!(argA is IEvaluatorAssignee)) {
                if (logErrors) Log.W(argA.GetType() + " is not assignable.");
                return null;
            }

            IEvaluatorAssignee assignee = (IEvaluatorAssignee)argA;
            if (!assignee.IsAssignableFrom(argB)) {
                if (logErrors) Log.W(assignee.GetType() + " is not assignable from " + argB.GetType());
                return null;
            }

            // AssignmentExpression<,> is closed over both return types at run time, because those
            // types are known only from the parsed nodes.
            return GenericClassInstantiator.CreateGenericInstance(typeof(AssignmentExpression<,>),
                                                                    new Type[] { argA.GetReturnType(), argB.GetReturnType() },
                                                                    new object[] { assignee, argB });
        }

        /// <summary>
        /// The primitive numeric types plus bool. Members of these types are given a double
        /// reference type below, matching the double arithmetic in ParseDoubleDoubleOperator; char
        /// and decimal are not in the list, so members of those types keep their own type.
        /// </summary>
        static bool IsNumeric(Type type) {
            return type == typeof(double) ||
                   type == typeof(float) ||
                   type == typeof(long) ||
                   type == typeof(ulong) ||
                   type == typeof(int) ||
                   type == typeof(uint) ||
                   type == typeof(short) ||
                   type == typeof(ushort) ||
                   type == typeof(sbyte) ||
                   type == typeof(byte) ||
                   type == typeof(bool);
        }
        /// <summary>
        /// Handles the -&gt; operator. The right operand must be a bare VariableExpression, whose
        /// name is looked up on the left operand's return type: first as a public field, then as a
        /// public property.
        /// </summary>
        static IEvaluatorExpression CreateFieldReference(IEvaluatorExpression arg, IEvaluatorExpression fieldExpr, bool logErrors) {
            Type argType = arg.GetReturnType();
            VariableExpression variableExp = fieldExpr as VariableExpression;
            if (variableExp == null) {
                if (logErrors) Log.W("Field name (" + fieldExpr.GetType() + ") is not a variable expression");
                return null;
            }
            string fieldName = variableExp.VariableName;
            // Reflection lookups can throw, for example GetProperty with an ambiguous name; the
            // catch turns any such exception into a null result plus an optional warning.
            try {
                FieldInfo fieldInfo = argType.GetField(fieldName);
                if (fieldInfo != null) {
                    Type fieldType = fieldInfo.FieldType;
                    // Example: an int field yields FieldReferenceExpression<double>, so it can be
                    // combined with numeric literals, which are parsed as double.
                    if (IsNumeric(fieldType)) {
                        fieldType = typeof(double);
                    }
                    return GenericClassInstantiator.CreateGenericInstance(typeof(FieldReferenceExpression<>), new Type[] { fieldType }, new object[] { arg, fieldInfo });
                }

                PropertyInfo propertyInfo = argType.GetProperty(fieldName);
                if(propertyInfo != null) {
                    Type fieldType = propertyInfo.PropertyType;
                    if (IsNumeric(fieldType)) {
                        fieldType = typeof(double);
                    }
                    return GenericClassInstantiator.CreateGenericInstance(typeof(PropertyReferenceExpression<>), new Type[] { fieldType }, new object[] { arg, propertyInfo });
                }

                if (logErrors) Log.W("Could not find member " + argType + "." + fieldName);
                return null;
            } catch (Exception e) {
                if (logErrors) Log.W("Error creating member reference for " + argType + "." + fieldName +": " + e);
                return null;
            }
        }
        /// <summary>
        /// Handles the =&gt; operator. The right operand must be the MethodCallExpression
        /// placeholder built from a $name$n token, and its Resolve call receives the left operand
        /// to produce the final node.
        /// </summary>
        static IEvaluatorExpression CreateMethodCall(IEvaluatorExpression arg, IEvaluatorExpression methodExpr, bool logErrors) {
            MethodCallExpression methodExp = methodExpr as MethodCallExpression;
            if (methodExp == null) {
                if (logErrors) Log.W("Attempting to call " + methodExpr.GetType() + " which is not a method, on " + arg);
                return null;
            }

            return methodExp.Resolve(arg, logErrors);
        }
        #endregion // Helper methods

        #region Parse Expression
        /// <summary>
        /// Core RPN reader. Tokens are split on spaces, and each one either pushes a leaf or pops
        /// its operands and pushes the combined node. Example: "2 3 +" pushes two double constants,
        /// then + pops 3 and 2 and pushes a binary node for their sum. Any token that fails aborts
        /// the whole parse with null.
        /// </summary>
        static IEvaluatorExpression ParseRPNToExpression(string rpnExpression, bool logErrors, bool secure) {
            if (string.IsNullOrEmpty(rpnExpression)) {
                return null;
            }

            StackOfExpressions stack = new StackOfExpressions();
            string[] splitExpression = rpnExpression.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < splitExpression.Length; i++) {
                string currentString = splitExpression[i];
                if (currentString.Length == 0) {
                    continue;
                }

                // A leading + or - on a multi-character token is split off into sign and applied
                // to variables, functions and context values through SignExpression.WithSign.
                // Operator branches read currentString rather than token, so operators such as --
                // or += are not affected by this split.
                string token = currentString;
                int sign = 1;
                if (currentString.Length > 1) {
                    if (currentString[0] == '+' || currentString[0] == '-') {
                        token = currentString.Substring(1);
                        sign = currentString[0] == '-' ? -1 : 1;
                    }
                }

                // Functions can be identified on-sight because they begin with @
                if(token.StartsWith("@") || currentString.StartsWith("$")) {
                    token = GetBaseFunctionName(token);
                }

                if (token[0] == '.' || char.IsDigit(token[0])) {
                    // If the first character is a digit or a decimal place, parse numbers from the string
                    double result;
                    bool floatNumber = false;
                    // Hex literals are parsed as int, so they are limited to 32 bits; the
                    // split-off sign is applied afterwards. Example: "-0x10" gives token "0x10",
                    // 16, then -16.
                    if (token.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase)) {
                        int intResult;
                        if(!int.TryParse(token.Substring(2), NumberStyles.AllowHexSpecifier, null, out intResult)) {
                            if (logErrors) Log.W("Cannot parse hexadecimal number {0}", token);
                            return null;
                        }
                        result = sign * intResult;
                    } else {
                        string numberString = currentString;
                        // A trailing f or F marks a float literal. The suffix is stripped, but the
                        // value is still parsed as double and narrowed when the node is built.
                        // Decimal literals parse currentString, so the sign stays in the text, as
                        // in "-2.5".
                        floatNumber = currentString.EndsWith("f", StringComparison.InvariantCultureIgnoreCase);
                        if (floatNumber) {
                            numberString = currentString.Substring(0, numberString.Length - 1);
                        }

                        if (!double.TryParse(numberString, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) {
                            if (logErrors) Log.W("Cannot parse number {0}", currentString);
                            return null;
                        }
                    }

                    // In secure mode, any whole value becomes a SecureConstantExpression holding
                    // an int, including 2.0 and a float literal such as 3f; 2.5 stays a double
                    // constant.
                    if (secure && (int)result == result) {
                        stack.Push(new SecureConstantExpression((int)result));
                    } else if (floatNumber) {
                        stack.Push(new ConstantExpression<float>((float)result));
                    } else {
                        stack.Push(new ConstantExpression<double>(result));
                    }
                } else if (char.IsLetter(token[0]) || token[0] == '_') {
                    // Using _ to start a variable is mostly to avoid required math constants from being changed out from substitution
                    //  e.g. _E instead of E
                    stack.Push(SignExpression.WithSign(new VariableExpression(token), sign));
                } else if (token[0] == '"') {
                    // If the first character is a ", read until the next instance of " and put that as a string
                    string value = Uri.UnescapeDataString(token.Substring(1, token.Length - 2));
                    // String literals arrive percent-encoded from ParseInfixToRPN so that spaces
                    // inside them survive the space split. The quotes are stripped and the text is
                    // unescaped before it becomes a string constant; for example "a%20b" becomes a
                    // b.
                    stack.Push(new ConstantExpression<string>(value));
                } else if ((token[0] == '@' && EvaluatorFunctions.HasFunction(token) && stack.Count >= EvaluatorFunctions.GetFunctionProperties(token).ArgumentCount)
                                            || (currentString[0] == '$' && currentString.LastIndexOf('$') > 1)) {
                    // Reached for a known @function when the stack holds at least its registered
                    // argument count, or for a $name$n method token. A non-varargs function takes
                    // its count from the registry; a varargs function reads the count after the
                    // first $ in the token; a method token reads it after the last $.
                    bool isFunction = token[0] == '@';
                    bool constant;
                    int argCount;
                    if (isFunction) {
                        EvaluatorFunctions.FunctionProperties properties = EvaluatorFunctions.GetFunctionProperties(token);

                        constant = properties.Constant;
                        if (properties.Varargs) {
                            if (!int.TryParse(currentString.Substring(currentString.IndexOf('$') + 1), out argCount)) {
                                if (logErrors) Log.W("Cannot parse argument count {0}", currentString);
                                return null;
                            }
                        } else {
                            argCount = properties.ArgumentCount;
                        }
                    } else {
                        constant = false;
                        if (!int.TryParse(currentString.Substring(currentString.LastIndexOf('$') + 1), out argCount)) {
                            if (logErrors) Log.W("Cannot parse argument count {0}", currentString);
                            return null;
                        }
                    }

                    // This is checked again because a varargs count can exceed the registered
                    // ArgumentCount tested in the branch condition, and a method count was not
                    // tested at all.
                    if (stack.Count < argCount) {
                        if (logErrors) Log.W("Insufficient argument stack count for " + currentString + "; Need " + argCount);
                        return null;
                    }

                    IEvaluatorExpression[] args = new IEvaluatorExpression[argCount];
                    // Arguments are popped in reverse, so args[0] is the leftmost argument as
                    // written. Example: for "1 2 @f$2", 2 is popped first into args[1] and 1 into
                    // args[0].
                    for (int argIndex = argCount - 1; argIndex >= 0; argIndex--) {
                        args[argIndex] = stack.Pop();
                    }

                    // An optional <Type> in the token, such as @f<string>, names the result type.
                    // It is passed on as text; null means none was given.
                    string returnType = null;
                    int startReturnType = currentString.IndexOf('<');
                    int endReturnType = currentString.IndexOf('>');
                    if (startReturnType >= 0 && endReturnType > startReturnType) {
                        returnType = currentString.Substring(startReturnType + 1, endReturnType - startReturnType - 1);
                    }

                    if (isFunction) {
                        stack.Push(SignExpression.WithSign(FunctionExpression.CreateFunctionExpression(EvaluatorFunctions.GetFunction(token), returnType,
                                                        logErrors, constant, args), sign));
                    } else {
                        // Method tokens become unresolved placeholders named without the leading
                        // $. They are bound to a target object only later, when the => operator is
                        // processed by CreateMethodCall.
                        stack.Push(MethodCallExpression.Placeholder(token.Substring(1), returnType, args));
                    }

                } else if (token[0] != '$' && stack.Count >= OperandCount(currentString)) {
                    // Operator tokens. If too few operands are on the stack, the token falls
                    // through to the invalid-token error below, except tokens starting with $,
                    // which become context values.
                    IEvaluatorExpression newStackItem;
                    int numOperands = OperandCount(currentString);
                    // The conditional ? takes three operands, because the infix pass removes the
                    // ':' text. Its branch type is decided by the top entry, the false case:
                    // string, or double for anything else. The condition must always be a double,
                    // so for c "a" "b" ? a ShortCircuitConditionalExpression<string> is built.
                    if (numOperands == 3) {
                        if(stack.Last().GetReturnType() == typeof(string)) {
                            IEvaluatorExpression<string> falseCase = stack.Pop<string>(logErrors);
                            IEvaluatorExpression<string> trueCase = stack.Pop<string>(logErrors);
                            IEvaluatorExpression<double> condition = stack.Pop<double>(logErrors);
                            if (falseCase != null && trueCase != null && condition != null) {
                                newStackItem = new ShortCircuitConditionalExpression<string>(condition, trueCase, falseCase);
                            } else {
                                // Error messages are already written
                                newStackItem = null;
                            }
                        } else {
                            IEvaluatorExpression<double> falseCase = stack.Pop<double>(logErrors);
                            IEvaluatorExpression<double> trueCase = stack.Pop<double>(logErrors);
                            IEvaluatorExpression<double> condition = stack.Pop<double>(logErrors);
                            if (condition != null && trueCase != null && falseCase != null) {
                                newStackItem = new ShortCircuitConditionalExpression<double>(condition, trueCase, falseCase);
                            } else {
                                // Error messages are already written
                                newStackItem = null;
                            }
                        }
                    } else if (numOperands == 2) {
                        // The right operand is on top, so it is popped first.
                        var arg2 = stack.Pop();
                        var arg1 = stack.Pop();
                        newStackItem = ParseOperator(currentString, arg1, arg2, logErrors);
                        if (newStackItem == null && logErrors) Log.W("No implementation of {0} {1} {2}", arg1.GetReturnType(), currentString, arg2.GetReturnType());
                    } else {
                        // A unary operator, including a {Type} conversion, passes a null second
                        // operand, which ParseOperator uses to select the single-operand double
                        // path.
                        var arg = stack.Pop();
                        if (arg != null) { 
                            newStackItem = ParseOperator(currentString, arg, null, logErrors);
                        } else {
                            newStackItem = null; // Error messages written already
                        }
                    }

                    if (newStackItem != null) {
                        stack.Push(newStackItem);
                    } else {
                        // Error messages are already written
                        return null;
                    }
                } else if (token[0] == '$') {
                    // Any other $ token is a context value. The token keeps its leading $, and any
                    // split-off sign is applied to the node.
                    stack.Push(SignExpression.WithSign(new ContextValueExpression(token), sign));
                } else {
                    if (logErrors) Log.W("Invalid token {0}", token);
                    return null;
                }
            }

            if (stack.Count > 1) {
                if (logErrors) Log.W("Invalid expression; too many results - {0}", rpnExpression);
            } else if (stack.Count < 1) {
                if (logErrors) Log.W("Invalid expression; not enough results - {0}", rpnExpression);
                return null;
            }

            return stack.Pop().Condense();
        }
        /// <summary>
        /// Typed wrapper. The untyped result is accepted only if it already implements
        /// IEvaluatorExpression&lt;T&gt;; no conversion is inserted. A mismatch is logged when
        /// enabled and, like a null tree, replaced by a DefaultExpression&lt;T&gt;.
        /// </summary>
        static IEvaluatorExpression<T> ParseRPNToExpression<T>(string rpnExpression, bool logErrors, bool secure) {
            IEvaluatorExpression rawExpression = ParseRPNToExpression(rpnExpression, logErrors, secure);
            if (rawExpression is IEvaluatorExpression<T>) {
                return (IEvaluatorExpression<T>)rawExpression;
            } else if (rawExpression != null && logErrors) {
                Log.W("Invalid expression return type {0} when looking for {1}", rawExpression.GetReturnType(), typeof(T));
            }

            // Prevent crashes if the expression just fails somehow
            return new DefaultExpression<T>();
        }

        /// <summary>
        /// Dispatch in a fixed order. Type-agnostic operators (conversions, -&gt;, =&gt; and plain
        /// =) are tried first on any operand types; only if they yield null are the operands
        /// checked as double or string. A mixed double/string pair is rejected, and so is a string
        /// with no second operand.
        /// </summary>
        static IEvaluatorExpression ParseOperator(string op, IEvaluatorExpression argA, IEvaluatorExpression argB, bool logErrors) {
            IEvaluatorExpression typeAgnostic = ParseTypeAgnosticOperator(op, argA, argB, logErrors);
            if (typeAgnostic != null) {
                return typeAgnostic;
            }

            IEvaluatorExpression<double> doubleA = argA as IEvaluatorExpression<double>;
            IEvaluatorExpression<double> doubleB = argB as IEvaluatorExpression<double>;
            IEvaluatorExpression<string> stringA = argA as IEvaluatorExpression<string>;
            IEvaluatorExpression<string> stringB = argB as IEvaluatorExpression<string>;

            if (doubleA != null && doubleB != null) {
                return ParseDoubleDoubleOperator(op, doubleA, doubleB, logErrors);
            } else if (stringA != null && stringB != null) {
                return ParseStringStringOperator(op, stringA, stringB);
            } else if (doubleA != null && argB == null) {
                return ParseDoubleDoubleOperator(op, doubleA, null, logErrors);
            } else {
                if (logErrors) Log.W("Invalid operator {0}", op);
                return null;
            }
        }
        /// <summary>
        /// Returns null for "not handled here", so the caller moves on to the typed tables. The
        /// short and long conversion spellings map directly; any other {Name} is looked up as a
        /// type by its name.
        /// </summary>
        static IEvaluatorExpression ParseTypeAgnosticOperator(string op, IEvaluatorExpression argA, IEvaluatorExpression argB, bool logErrors) {
            switch (op) {
                case "{d}":
                case "{double}":
                    return ConversionExpression<double>.Convert(argA);
                case "{i}":
                case "{int}":
                    return ConversionExpression<int>.Convert(argA);
                case "{f}":
                case "{float}":
                    return ConversionExpression<float>.Convert(argA);
                case "->":
                    return CreateFieldReference(argA, argB, logErrors);
                case "=>":
                    return CreateMethodCall(argA, argB, logErrors);
                case "=":
                    return CreateAssignmentExpression(argA, argB, logErrors);
                default:
                    break;
            }

            if(op.StartsWith("{") && op.EndsWith("}")) {
                Type conversionType = GenericClassInstantiator.FindType(op.Substring(1, op.Length - 2));
                if (conversionType != null) {
                    // An operand whose return type already matches is returned unchanged, so no
                    // conversion node is added.
                    if (argA.GetReturnType() == conversionType) {
                        return argA;
                    } else {
                        // ConversionExpression<> is closed over the found type through reflection,
                        // because that type is known only from the token text.
                        return GenericClassInstantiator.CreateGenericInstance(typeof(ConversionExpression<>), new Type[] { conversionType }, new object[] { argA, false });
                    }
                } else {
                    if (logErrors) Log.W("{0}", "Could not find type for conversion: " + op);
                }
            }

            return null;
        }
        /// <summary>
        /// String operators. Comparisons return 1 or 0 as double so they can serve as the condition
        /// of ?, which requires a double; only + returns a string. Ordering uses CompareTo, which
        /// follows the current culture, while ~= compares case- and accent-insensitively under the
        /// invariant culture. Unknown operators return null without logging.
        /// </summary>
        static IEvaluatorExpression ParseStringStringOperator(string op, IEvaluatorExpression<string> argA, IEvaluatorExpression<string> argB) {
            switch(op) {
                case "==":
                    return CreateBinaryExpression<string, string, double>(((a, b) => a == b ? 1 : 0), argA, argB);
                case "!=":
                    return CreateBinaryExpression<string, string, double>(((a, b) => a != b ? 1 : 0), argA, argB);
                case "~=":
                    return CreateBinaryExpression<string, string, double>(((a, b) => string.Compare(a, b, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0 ? 1 : 0), argA, argB);
                case "+":
                    return CreateBinaryExpression<string, string, string>(((a, b) => a + b), argA, argB);
                case ">":
                    return CreateBinaryExpression<string, string, double>(((a, b) => a.CompareTo(b) > 0 ? 1 : 0), argA, argB);
                case ">=":
                    return CreateBinaryExpression<string, string, double>(((a, b) => a.CompareTo(b) >= 0 ? 1 : 0), argA, argB);
                case "<":
                    return CreateBinaryExpression<string, string, double>(((a, b) => a.CompareTo(b) < 0 ? 1 : 0), argA, argB);
                case "<=":
                    return CreateBinaryExpression<string, string, double>(((a, b) => a.CompareTo(b) <= 0 ? 1 : 0), argA, argB);

                default:
                    return null;
            }
        }
        /// <summary>
        /// Numeric operators on doubles. Truth values are 1 and 0, and a null argB marks a unary
        /// call. Bitwise operators truncate both operands to int first, so 5.9 &amp; 3 is evaluated
        /// as 5 &amp; 3, which is 1.
        /// </summary>
        static IEvaluatorExpression<double> ParseDoubleDoubleOperator(string op, IEvaluatorExpression<double> argA, IEvaluatorExpression<double> argB, bool logErrors) {
            switch (op) {
                // Single-arg
                case "!":
                    return CreateUnaryExpression<double, double>(((a) => a == 0 ? 1 : 0 ), argA);
                case "~":
                    // ~ also truncates to int first; for example, ~2.7 gives ~2, which is -3.
                    return CreateUnaryExpression<double, double>((q => ~(int)q), argA);
                // # turns a constant into a secure constant. An existing secure constant passes
                // through unchanged; any other constant is evaluated once with a null argument and
                // truncated, so 3.7 becomes 3. Non-constant operands are rejected.
                case "#":
                    if (argA is SecureConstantExpression) {
                        return argA;
                    } else if (argA.IsConstant) {
                        var val = argA.GetValue(null);
                        var intVal = (int)val;
                        if (logErrors && intVal != val) Log.W("Securing a non-integer value, losing precision");
                        return new SecureConstantExpression(intVal);
                    } else {
                        if (logErrors) Log.W("Secure value operator must be applied to a constant expression");
                        return null;
                    }
                    // Increment and decrement
                case "++":
                case "--":
                case "+++":
                case "---":
                    // Prefix ++ and -- and the postfix spellings +++ and --- need an assignable
                    // operand. The step is +1 or -1 depending on the first character, and the
                    // three-character postfix spelling sets the last flag of IncrementExpression.
                    if (!(argA is IEvaluatorAssignee)) {
                        if (logErrors) Log.W(argA.GetType() + " is not assignable.");
                        return null;
                    }
                    return new IncrementExpression(argA, op[0] == '+' ? 1 : -1, op.Length == 3);

                // Two-arg
                case "+":
                    return CreateBinaryExpression(((a, b) => a + b), argA, argB);
                case "-":
                    return CreateBinaryExpression(((a, b) => a - b), argA, argB);
                case "%":
                    // % is the C# floating-point remainder, so its sign follows the left operand:
                    // -7 % 3 is -1.
                    return CreateBinaryExpression(((a, b) => a % b), argA, argB);
                case "**":
                    return CreateBinaryExpression(((a, b) => Math.Pow(a, b)), argA, argB);
                case "*":
                    return CreateBinaryExpression(((a, b) => a * b), argA, argB);
                case "/":
                    // Plain double division: dividing by zero yields infinity or NaN and does not
                    // throw.
                    return CreateBinaryExpression((a, b) => a / b, argA, argB);
                case "&":
                    return CreateBinaryExpression<double, double, double>(((a, b) => (int)a & (int)b), argA, argB);
                case "&&":
                    return new ShortCircuitAndExpression(argA, argB);
                case "^":
                    return CreateBinaryExpression<double, double, double>(((a, b) => (int)a ^ (int)b), argA, argB);
                case "|":
                    return CreateBinaryExpression<double, double, double>(((a, b) => (int)a | (int)b), argA, argB);
                case "||":
                    return new ShortCircuitOrExpression(argA, argB);
                case "<<":
                    // Shift counts are truncated to int as well, and C# masks an int shift count
                    // to its low five bits, so 1 << 33 gives 2.
                    return CreateBinaryExpression<double, double, double>((a, b) => (int)a << (int)b, argA, argB);
                case ">>":
                    return CreateBinaryExpression<double, double, double>((a, b) => (int)a >> (int)b, argA, argB);
                case ">":
                    return CreateBinaryExpression<double, double, double>(((a, b) => a > b ? 1 : 0), argA, argB);
                case ">=":
                    return CreateBinaryExpression<double, double, double>(((a, b) => a >= b ? 1 : 0), argA, argB);
                case "<":
                    return CreateBinaryExpression<double, double, double>(((a, b) => a < b ? 1 : 0), argA, argB);
                case "<=":
                    return CreateBinaryExpression<double, double, double>(((a, b) => a <= b ? 1 : 0), argA, argB);
                case "~=":
                    // An absolute tolerance of 1e-15: 0.1 + 0.2 ~= 0.3 gives 1, because the two
                    // differ by about 5.6e-17.
                    return CreateBinaryExpression<double, double, double>(((a, b) => Math.Abs(a-b) < 1e-15 ? 1 : 0), argA, argB);
                case "==":
                    return CreateBinaryExpression<double, double, double>(((a, b) => a == b ? 1 : 0), argA, argB);
                case "!=":
                    return CreateBinaryExpression<double, double, double>(((a, b) => a != b ? 1 : 0), argA, argB);
                case "??":
                    // ?? requires a bare variable on the left, and the node receives the variable
                    // node itself rather than its value.
                    if (!(argA is VariableExpression)) {
                        if (logErrors) Log.W("Value in null coalescing operator is not a variable");
                        return null;
                    }
                    return new NullCoalescingExpression((VariableExpression)argA, argB);
                case "=":
                case "+=":
                case "-=":
                case "*=":
                case "/=":
                case "&=":
                case "|=":
                case "^=":
                    // Compound assignments are rewritten as a plain assignment of a combined
                    // value, using the first character of op as the operator. For x += 2, argB
                    // becomes the node for x + 2, and x is then assigned that node.
                    if (op != "=") {
                        argB = ParseDoubleDoubleOperator(op.Substring(0, 1), argA, argB, logErrors);
                    }
                    return (IEvaluatorExpression<double>)CreateAssignmentExpression(argA, argB, logErrors);
                case ",":
                    // The comma operator's value is its right operand, so (1, 2) gives 2.
                    return CreateBinaryExpression(((a, b) => b), argA, argB);
                default:
                    if (logErrors) Log.W("Invalid operator {0}", op);
                    return null;
            }
        }
        #endregion

        #region Placeholder class for non-typed evaluation
        /// <summary>
        /// A List used as the expression stack, with the newest entry on top. Pop&lt;T&gt; removes
        /// the top entry before checking it, so the entry is consumed even when its type does not
        /// match and null is returned.
        /// </summary>
        class StackOfExpressions : List<IEvaluatorExpression> {
            public IEvaluatorExpression<T> Pop<T>(bool logErrors) {
                var item = this.Pop();
                if (item is IEvaluatorExpression<T>) {
                    return (IEvaluatorExpression<T>)item;
                } else {
                    if (logErrors) Log.W("Looking for operand of type " + typeof(T) + " but found " + (item == null ? "null" : item.GetReturnType().ToString()));
                    return null;
                }
            }
        }
        #endregion
    }
}
