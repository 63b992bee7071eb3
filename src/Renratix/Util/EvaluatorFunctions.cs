/*
 * Keeps one static registry for an expression evaluator that maps function names beginning with @
 * to delegates and their call shapes. The static constructor fills it with built-in math functions
 * grouped by arity. The AddFunction overloads add more once CheckFunctionName accepts the name,
 * and the remove, has and get methods read or change the same dictionary. For each delegate,
 * FunctionProperties reads the parameter list once to record how many ordinary arguments it takes,
 * whether a trailing array collects the rest, and the Constant flag given at registration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Renratix.Util {
    /// <summary>
    /// Contains the built in functions for the evaluator.
    /// Also allows for adding custom functions to be used as well.
    /// </summary>
    /// <remarks>
    /// Custom functions must follow the following rules:
    /// <ul>
    /// <li>name must be at least 2 characters</li>
    /// <li>name must begin with the @ symbol</li>
    /// <li>may not contain the following delimiting characters $, space, (, or )</li>
    /// <li>when passing functions, the first parameter must be the evaluator itself</li>
    /// <li>when passing functions, the second parameter must be the function name itself</li>
    /// <li>when passing array type params, the last parameter must be the array</li>
    /// <li>functions as parameters are not supported</li>
    /// </ul>
    /// </remarks>
    public static class EvaluatorFunctions {

        /// <summary>
        /// ArgumentCount excludes a leading EvaluatorVariables parameter, a Type parameter after
        /// it, and any trailing array, which Varargs reports instead.
        /// </summary>
        public struct FunctionProperties {
            public readonly Delegate Function;
            public readonly int ArgumentCount;
            public readonly bool Varargs;
            public readonly bool Constant;

            public FunctionProperties(Delegate function, bool constant) {
                Function = function;
                var ps = function.Method.GetParameters();
                Constant = constant;
                int offset = 0;
                // Only the first parameter is tested, so EvaluatorVariables in a later position is
                // counted as an ordinary argument.
                if(ps.Length > offset && ps[offset].ParameterType == typeof(EvaluatorVariables)) {
                    offset++;
                }

                // A string in this slot, as in the overloads taking a name, is not skipped and
                // counts as an argument.
                if(ps.Length > offset && ps[offset].ParameterType == typeof(Type)) {
                    offset++;
                }

                // Guards the last-parameter check for parameterless delegates such as the @rand
                // lambda.
                if (ps.Length > 0) {
                    Varargs = ps[ps.Length - 1].ParameterType.IsArray;
                }
                else {
                    Varargs = false;
                }

                // Math.Min has (double, double) and gets 2. The @switch lambda has (double[]), so
                // Varargs is true and the count is 1 - 1 - 0 = 0. Func<EvaluatorVariables, string,
                // double, double> gets 3 - 0 - 1 = 2.
                ArgumentCount = ps.Length - (Varargs ? 1 : 0) - offset;
            }
        }
        
        static EvaluatorFunctions() {
            // This group is first in the loop below, so it is the only one registered with
            // Constant false; Random.value changes on each call.
            var constantNoArgFunctions = new Dictionary<string, Func<double>>() {
                {"@rand",   () => Random.value },
            };

            var oneArgFunction = new Dictionary<string, Func<double, double>>() {
                {"@abs",            Math.Abs},
                {"@floor",          Math.Floor},
                {"@ceil",           Math.Ceiling},
                {"@sqrt",           Math.Sqrt},
                {"@sin",            Math.Sin},
                {"@cos",            Math.Cos},
                {"@tan",            Math.Tan},
                {"@asin",           Math.Asin},
                {"@acos",           Math.Acos},
                {"@atan",           Math.Atan},
                {"@exp",            Math.Exp},
                {"@sign",           (val) => Math.Sign(val)},
                {"@round",          Math.Round},
                {"@log10",          Math.Log10},
                {"@ln",             Math.Log},
                {"@isNaN",          (val) => double.IsNaN(val) ? 1 : 0},
                {"@isInfinity",     (val) => double.IsInfinity(val) ? 1 : 0},
                {"@isPositiveInfinity", (val) => double.IsPositiveInfinity(val) ? 1 : 0},
                {"@isNegativeInfinity", (val) => double.IsNegativeInfinity(val) ? 1 : 0},
                {"@gamma",          MathUtilities.Gamma},
                {"@logGamma",       MathUtilities.LogGamma}
            };

            var twoArgFunction = new Dictionary<string, Func<double, double, double>>() {
                {"@min",            Math.Min},
                {"@max",            Math.Max},
                {"@atan2",          Math.Atan2},
                {"@log",            Math.Log},
                {"@pingPong",       Mathd.PingPong},
                {"@repeat",         Mathd.Repeat},
                {"@roundMult",      MathUtilities.RoundMultiple}
            };

            var threeArgFunction = new Dictionary<string, Func<double, double, double, double>>() {
                {"@clamp",          Mathd.Clamp},
                {"@lerp",           Mathd.Lerp},
                {"@inverseLerp",    Mathd.InverseLerp}
            };

            var varArgFunctions = new Dictionary<string, Func<double[], double>>() {
                {"@switch",         (args) => args[(int)Mathd.Clamp(args[0], 0, args.Length-2)+1] }
            };

            AllFunctionProperties = new Dictionary<string, FunctionProperties>();
            // j is the index of the group being copied, and j > 0 marks every group after the
            // first as constant. The non-generic IDictionary lets the differently typed
            // dictionaries share one loop, with each value cast back to Delegate.
            int j = 0;
            foreach(var dict in new IDictionary[] {
                constantNoArgFunctions, oneArgFunction, twoArgFunction, threeArgFunction, varArgFunctions
            }) {
                foreach(var key in dict.Keys) {
                    var k = (string)key;
                    AllFunctionProperties[k] = new FunctionProperties((Delegate)dict[k], j > 0);
                }
                j++;
            }

        }

        /// <summary>
        /// Every method here shares this dictionary, and the static constructor creates it, so it
        /// exists before any lookup or registration.
        /// </summary>
        private static Dictionary<string, FunctionProperties> AllFunctionProperties;

        /// <summary>
        /// Throws rather than returning false. The duplicate check runs before the format rules, so
        /// a built-in name must be removed before it can be redefined.
        /// </summary>
        private static void CheckFunctionName(string name) {
            if(name == null) {
                throw new NullReferenceException("No function name provided");
            }

            if(AllFunctionProperties.ContainsKey(name)) {
                throw new ArgumentException("Function" + name + " is already defined");
            }

            if(!name.StartsWith("@") || name.Length < 2) {
                throw new ArgumentException("Function names must begin with an @ followed by at least one other character", "name");
            }

            if(name.Contains("$")) {
                throw new ArgumentException("Function names must not contain the '$' special character");
            }

            if(name.Contains(" ")) {
                throw new ArgumentException("Function names cannot contain a space character");
            }

            if(name.Contains("(") || name.Contains(")")) {
                throw new ArgumentException("Function names cannot contain a parenthesis character");
            }
        }

        public static bool ValidFunctionName(string name) {
            if(name == null) {
                return false;
            }

            if(!name.StartsWith("@") || name.Length < 2) {
                return false;
            }

            if(name.Contains("$") || name.Contains(" ") || name.Contains("(") || name.Contains(")")) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overloads whose first parameter is EvaluatorVariables default to constant false, and the
        /// rest default to true. Each one stores the function only after the name passes
        /// validation.
        /// </summary>
        public static void AddFunction(string name, Func<double> function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        /// <summary>
        /// The string parameter is neither EvaluatorVariables nor Type, so it counts as one
        /// ordinary argument.
        /// </summary>
        public static void AddFunction(string name, Func<string, double > function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        /// <summary>
        /// EvaluatorVariables is skipped but the string is counted, giving an ArgumentCount of 1.
        /// </summary>
        public static void AddFunction(string name, Func<EvaluatorVariables, string, double> function, bool constant = false) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<EvaluatorVariables, string, double, double> function, bool constant = false) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<double, double> function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<EvaluatorVariables, double, double> function, bool constant = false) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<double, double, double> function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<double, double, double, double> function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Delegate function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        /// <summary>
        /// Returns false when the name is absent; built-in names can be removed like any other.
        /// </summary>
        public static bool RemoveFunction(string name) {
            return AllFunctionProperties.Remove(name);
        }

        public static bool HasFunction(string functionName) {
            return AllFunctionProperties.ContainsKey(functionName);
        }
        
        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown name, so use HasFunction first
        /// where a name may be missing.
        /// </summary>
        public static FunctionProperties GetFunctionProperties(string functionName) {
            return AllFunctionProperties[functionName];
        }

        /// <summary>
        /// Returns the delegate associated with the function name, throws an exception if none is found
        /// </summary>
        /// <param name="functionName"></param>
        /// <returns></returns>
        public static Delegate GetFunction(string functionName) {
            return AllFunctionProperties[functionName].Function;
        }
    }
}
