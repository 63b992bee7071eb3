namespace Renratix.Util {
    using UnityEngine;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A symbol table of variables and values, used by <see cref="IEvaluatorExpression{T}"/>s
    /// to render values and equations.
    /// </summary>
    /// <remarks>One instance of the Variables class should be created, and its
    /// variables passed to every <see cref="IEvaluatorExpression{T}"/> in order to <c>Evaluate</c>
    /// itself and its subexpressions.  This will make it possible for any expression to contain
    /// variables that reference the values of other expressions.</remarks>
    public class EvaluatorVariables : IEnumerable<KeyValuePair<string, VariableValue>> {
        /// <summary>
        /// The single shared table returned by Instance. The static constructor builds it once, so
        /// the built-in values exist before any caller can read them.
        /// </summary>
        private static readonly EvaluatorVariables instance;

        // Arbitrary named context values.
        private Dictionary<string, object> arbitraryContext;

        /// <summary>
        /// Dictionary mapping variable names to Values.
        /// </summary>
        private Dictionary<string,VariableValue> variables =
            new Dictionary<string, VariableValue>();

        /// <summary>
        /// Names that shouldn't be removed.
        /// </summary>
        private HashSet<string> ReservedNames;

        /// <summary>
        /// Keep track of the variables that are involved in a circular chain of dependency
        /// to avoid infinite looping.
        /// </summary>
        private HashSet<string> equatingVariables = new HashSet<string>();

        /// <summary>
        /// Characters that are not allowed in variable names.
        /// </summary>
        private const string InvalidCharacters = " @~!%^&*()-+=/<>|,";
        private static readonly char[] InvalidCharactersArr;

        /// <summary>
        /// Order matters here. InvalidCharactersArr must be filled before the first SetVariable,
        /// because every SetVariable validates the name against it. ReservedNames stays null until
        /// the last step, which lets CheckReserved accept the built-ins. Every name added before
        /// that step becomes reserved.
        /// </summary>
        static EvaluatorVariables()
        {
            InvalidCharactersArr = InvalidCharacters.ToCharArray();
            instance = new EvaluatorVariables();

            // Add Builtin variables.
            instance.SetVariable("Time.BestGuess", BestGuess);
            // Time and Delta are passed as methods, so they bind to a delegate overload and are
            // queried on every lookup instead of being fixed at startup.
            instance.SetVariable("Time.Time", Time);
            instance.SetVariable("Time.Delta", Delta);

            // Plain doubles convert implicitly to a constant VariableValue, so these never change
            // after registration.
            instance.SetVariable("Math.PI", Math.PI);
            instance.SetVariable("Math.E", Math.E);
            // Rad2Deg is 180/π ≈ 57.2958 and Deg2Rad is π/180 ≈ 0.0174533.
            instance.SetVariable("Math.Rad2Deg", 180 / Math.PI);
            instance.SetVariable("Math.Deg2Rad", Math.PI / 180);

            instance.SetVariable("Infinity", double.PositiveInfinity);
            instance.SetVariable("Epsilon", double.Epsilon);
            instance.SetVariable("MaxValue", double.MaxValue);
            instance.SetVariable("MinValue", double.MinValue);
            instance.SetVariable("NaN", double.NaN);
            // Booleans are stored as 1 and 0 so formulas can use them in arithmetic.
            instance.SetVariable("true", 1d);
            instance.SetVariable("false", 0d);

            // This runs before ReservedNames is captured, so the App.* names are reserved too.
            SetAppVersionVariables();

            // The int literal widens to double and then converts to a constant value.
            instance.SetVariable("Android", 1);

            // These are the reserved names.
            instance.ReservedNames = new HashSet<string>(instance.variables.Keys);
            instance.ReservedNames.TrimExcess();
        }



        /// <summary>
        /// App.BuildNumber is set before the try, so it exists even if version parsing throws.
        /// Missing or non-numeric parts stay 0, because TryParse writes 0 on failure. For example,
        /// "1.2" gives major 1, minor 2, bugfix 0.
        /// </summary>
        static void SetAppVersionVariables() {
            instance.SetVariable("App.BuildNumber", 0);
            // Allow parsing version numbers that are just stuff like "1" or "1.2"
            try {
                int major = 0;
                int minor = 0;
                int bugfix = 0;
                var parts = Application.version.Split(new[] {'.'});
                if (parts.Length > 0) {
                    int.TryParse(parts[0], out major);
                }
                if (parts.Length > 1) {
                    int.TryParse(parts[1], out minor);
                }
                if (parts.Length > 2) {
                    int.TryParse(parts[2], out bugfix);
                }
                instance.SetVariable("App.Version.Major", (double) major);
                instance.SetVariable("App.Version.Minor", (double) minor);
                instance.SetVariable("App.Version.Bugfix", (double) bugfix);
                // The three parts are packed as major*10000 + minor*100 + bugfix, e.g. 1.2.3 gives
                // 10203. A part of 100 or more carries into the next field: 1.100.0 and 2.0.0 both
                // give 20000.
                instance.SetVariable("App.Version.Code", (double) (major*10000 + minor*100 + bugfix));
            }
            catch (Exception) {
                // Version number was bogus somehow.
            }
        }

        /// <summary>
        /// Gets the global variable context shared by everything.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static EvaluatorVariables Instance {
            get { return instance; }
        }

        /// <summary>
        /// Gets an arbitrary context value from the variable bag.
        /// </summary>
        /// <param name="key">The key we used to store the value.</param>
        /// <param name="defaultValue">The value to use if the key had no value already set.</param>
        /// <typeparam name="T">The type of the value. Execptions could be thrown if T doesn't match the type set.
        /// </typeparam>
        /// <returns>
        /// The context value that was set, or the default value if no value was set on the key.
        /// </returns>
        public virtual T GetContextValue<T>(string key, T defaultValue = default(T)) {
            return arbitraryContext.Get(key, defaultValue);
        }

        /// <summary>
        /// Sets the context value that can be looked up later through GetContextValue().
        /// </summary>
        /// <param name="key">The key we're setting.</param>
        /// <param name="value">The new value that should be referred to when querying this context key.</param>
        public virtual void SetContextValue(string key, object value) {
            // The context dictionary is created on the first set, so instances that never store
            // context values carry none.
            if (arbitraryContext == null) {
                arbitraryContext = new Dictionary<string, object>();
            }
            arbitraryContext[key] = value;
        }

        /// <summary>
        /// Checks to see if a context value was ever set.
        /// </summary>
        /// <param name="key">The key to query.</param>
        /// <returns>
        /// <c>true</c> if a value has been set, <c>false</c> otherwise.
        /// </returns>
        public virtual bool HasContextValue(string key) {
            // When no context value has ever been set, this returns false without touching a
            // dictionary.
            return arbitraryContext != null && arbitraryContext.ContainsKey(key);
        }

        /// <summary>
        /// Gets the value of the specified variable.
        /// </summary>
        public double this[string name] {
            // This starts with no declaring context; it is meant for reads outside an evaluation,
            // as the GetValue remarks describe.
            get {
                EvaluatorVariables secondaryContext = null;
                return GetValue(name, ref secondaryContext);
            }
            set { SetVariable(name, value); }
        }

        /// <summary>
        /// Gets the value of the variable at the time of evaluation.  If this variable references another one, it
        /// may cause the other variables to evaluate as well.
        /// </summary>
        /// <remarks>Do *not* use this to get the value of a variable if you're evaluating something!  Use the
        /// ref instance of the variables, or else the contexts will get lost down the line.</remarks>
        /// <param name="name">The variable's name</param>
        /// <param name="secondaryContext">The <see cref="EvaluatorVariables"/> in which the variable
        /// was originally declared.  This allows a variable to access values from the context in which it
        /// was declared, instead of the one in which it was used.</param>
        /// <returns>The current value of the variable.</returns>
        public virtual double GetValue(string name, ref EvaluatorVariables secondaryContext) {
            // A name that is already being evaluated means a circular reference, such as A
            // referring to B referring to A. The repeated lookup yields 0 with a warning instead
            // of recursing forever.
            if (this.equatingVariables.Contains(name)) {
                Log.W("loop detected evaluating variable \"{0}\"", name);
                return 0;
            }
            // Undefined names evaluate to 0, without any warning.
            if (!variables.ContainsKey(name)) {
                return 0;
            }

            // The name is marked as in progress while it evaluates. The finally removes it even if
            // a getter throws, so a failed evaluation doesn't leave the name looking like a loop.
            this.equatingVariables.Add(name);
            try {
                VariableValue value = variables[name];
                return value.GetCurrentValue(ref secondaryContext);
            } finally {
                this.equatingVariables.Remove(name);
            }
        }

        /// <summary>
        /// Ensure that a given variable name is valid.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// Throws an exception if the name is invalid
        /// </exception>
        /// <throws>"Invalid variable name." if the name isn't a valid variable name.</throws>
        public static void ValidateVariableName(string name) {
            // A name must be non-empty, start with a letter or underscore, and contain none of
            // InvalidCharacters. Dots are allowed, and the built-in Time.* and App.* names depend
            // on that.
            if (name.Length == 0) {
                throw new ArgumentException("Zero-length variable name.", "name");
            }
            if (!char.IsLetter(name[0]) && name[0] != '_') {
                throw new ArgumentException("Invalid variable name. Variable names must start with a letter or underscore.", "name");
            }
            if (name.IndexOfAny(InvalidCharactersArr) >= 0) {
                throw new ArgumentException("Invalid variable name. Variable names cannot contain any of the following characters: \"" + InvalidCharacters + "\"");
            }
        }

        private void CheckReserved(string name) {
            // This only blocks names that are both reserved and currently present. Before
            // ReservedNames is assigned, every name passes.
            if ((ReservedNames != null) && variables.ContainsKey(name) && ReservedNames.Contains(name)) {
                throw new ArgumentException("The variable name " + name + " is reserved.", name);
            }
        }

        /// <summary>
        /// To be overridden in subclasses that need to do something when a variable is set.
        /// </summary>
        protected virtual void DoSetVariable(string name, VariableValue value) {
            // All SetVariable overloads reach this after validation, so an override sees every
            // assignment.
            variables[name] = value;
        }

        /// <summary>
        /// Sets the constant value of the specified variable to the specified value.
        /// </summary>
        public void SetVariable(string name, VariableValue value) {
            // Validation and the reserved check run before the store, so a rejected name leaves
            // the table unchanged.
            ValidateVariableName(name);
            CheckReserved(name);
            DoSetVariable(name, value);
        }

        /// <summary>
        /// Sets the variable getter.
        /// </summary>
        /// <param name="name">The variable to set.</param>
        /// <param name="valueGetter">The delegate to use to query the variable.</param>
        public void SetVariable(string name, VariableGetter valueGetter) {
            ValidateVariableName(name);
            CheckReserved(name);
            // The delegate is wrapped and called on every read, not sampled now.
            DoSetVariable(name, new DelegateVariableValue(valueGetter));
        }

        /// <summary>
        /// Sets the variable getter to read the <em>provided</em> <c>EvaluatorVariables</c>. This is
        /// useful for variables that are intended to have different behaviours in different contexts.
        /// </summary>
        /// <param name="name">The variable to set.</param>
        /// <param name="valueGetter">The delegate to use to query the variable.</param>
        public void SetVariable(string name, ContextVariableGetter valueGetter) {
            ValidateVariableName(name);
            CheckReserved(name);
            // The getter receives whatever secondary context GetCurrentValue is given. That is
            // null when the value is read through the indexer or CurrentValue.
            DoSetVariable(name, new DelegateContextVariableValue(valueGetter));
        }

        /// <summary>
        /// Removes the specified variable.
        /// </summary>
        public virtual void RemoveVariable(string name) {
            // The name isn't validated here. Removing an unknown name does nothing, and a reserved
            // name throws.
            CheckReserved(name);
            variables.Remove(name);
        }

        /// <summary>
        /// Synonym for SetVariable().
        /// </summary>
        public void Add(string name, VariableValue value) {
            SetVariable(name, value);
        }

        /// <summary>
        /// Synonym for SetVariable().
        /// </summary>
        public void Add(string name, VariableGetter valueGetter) {
            SetVariable(name, valueGetter);
        }

        /// <summary>
        /// Synonym for SetVariable().
        /// </summary>
        public void Add(string name, ContextVariableGetter valueGetter) {
            SetVariable(name, valueGetter);
        }

        /// <summary>
        /// Clears the contents of this object.  After calling, this variables-set contains
        /// only the reserved variables.  Also, no subclass-specific
        /// data is guaranteed to survive this call!
        /// </summary>
        public virtual void Clear() {
            // With no reserved names, everything is removed. Otherwise the keys are copied into a
            // list first, because a Dictionary can't be modified while it is being enumerated.
            if ((ReservedNames == null) || (ReservedNames.Count == 0)) {
                variables.Clear();
            } else {
                var removeVars = new List<string>(variables.Keys);
                foreach (var name in removeVars) {
                    if (!ReservedNames.Contains(name)) {
                        variables.Remove(name);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the variable's value object, or null if it's not defined.
        /// </summary>
        public virtual VariableValue GetVariable(string name) {
            // TryGetValue leaves value null for an unknown name.
            VariableValue value;
            variables.TryGetValue(name, out value);
            return value;
        }

        /// <summary>
        /// Returns true if this variables-set contains the specified variable.
        /// Use <see cref="GetValue"/> if you want to find out the variable's value.
        /// </summary>
        public virtual bool HasVariable(string name) {
            return variables.ContainsKey(name);
        }

        /// <summary>
        /// Determines whether the variable name is allowed to be changed by external code. This could be because
        /// the variable may not even exist (in which case it can be whatever you want), or because the
        /// variable is an engine-controlled setting.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the variable name is a <c>const</c> variable; otherwise, <c>false</c>.
        /// </returns>
        public bool IsVariableConstant(string name) {
            // The only way to mark a variable as constant is to mark it reserved. Only those of us here
            // in the engine are allowed to declare reserved variables. And if the constant is supposed
            // to be writable but is being the reserved bit is being used...well, then the user can just declare
            // another value to sit inside the container.
            return ReservedNames != null && ReservedNames.Contains(name) && GetVariable(name).IsConstant;
        }

        /// <summary>
        /// Enumerate the variables held in this container.
        /// </summary>
        /// <returns>
        /// An enumerator.
        /// </returns>
        public IEnumerator<KeyValuePair<string, VariableValue>> GetEnumerator() {
            // This enumerates the live dictionary, so adding or removing variables during
            // iteration throws InvalidOperationException.
            return variables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return variables.GetEnumerator();
        }

        #region Built-in variables
        // Functions to implement the built-in functions.
        private static double BestGuess() {
            // This is a wall-clock estimate in seconds since 1970, unlike Time.Time, which is
            // Unity's game time.
            return TimeUtil.ToSecondsSince1970(TimeUtil.BestGuessCurrentDateTime);
        }

        private static double Time() {
            // The name is fully qualified because the method called Time would otherwise hide
            // UnityEngine.Time here.
            return UnityEngine.Time.time;
        }

        private static double Delta() {
            // Seconds elapsed during the last frame.
            return UnityEngine.Time.deltaTime;
        }

        #endregion
    }
}
namespace Renratix.Util {
    using System;

    /// <summary>
    /// A container for a variable value (of type <c>double</c>, identical to the
    /// <see cref="IEvaluatorExpression{double}"/> type as well). Abstracts the different possibilities
    /// of a variable value, such as a delegate getter, a constant value, or a more complex expression.
    /// </summary>
    public abstract class VariableValue {
        /// <summary>
        /// Gets the current value of the variable.
        /// </summary>
        public abstract double GetCurrentValue(ref EvaluatorVariables secondaryContext);

        /// <summary>
        /// Determines whether this instance is constant.
        /// </summary>
        public virtual bool IsConstant {
            // Only ConstantVariableValue reports true, and IsVariableConstant depends on this.
            get { return false; }
        }

        /// <summary>
        /// Converts the value to a <c>double</c> quickly.
        /// </summary>
        public double CurrentValue {
            get {
                // The secondary context is null, so values that depend on their declaring context
                // see none here.
                EvaluatorVariables secondaryContext = null;
                return GetCurrentValue(ref secondaryContext);
            }
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="VariableValue"/> to <see cref="System.Double"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator double(VariableValue value) {
            // Converting a null VariableValue throws NullReferenceException.
            return value.CurrentValue;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.Double"/> to <see cref="VariableValue"/>.
        /// </summary>
        /// <param name="d">The source Double.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator VariableValue(double d) {
            // Every double assigned where a VariableValue is expected becomes a fixed constant.
            return new ConstantVariableValue(d);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.String"/> to <see cref="VariableValue"/>.
        /// </summary>
        /// <param name="equation">The source equation.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator VariableValue(string equation) {
            // Strings are parsed as equations, not stored as text.
            return EquationVariableValue.Parse(equation);
        }

        /// <summary>
        /// Wraps the expression in a variable value.
        /// </summary>
        public static VariableValue Wrap(IEvaluatorExpression<double> expression) {
            // "<no source>" only shows up in ToString.
            return new EquationVariableValue(expression, "<no source>");
        }

        /// <summary>
        /// Wraps the expression in a variable value.
        /// </summary>
        public static VariableValue Wrap(IEvaluatorExpression<double> expression, string source) {
            return new EquationVariableValue(expression, source);
        }

        /// <summary>
        /// Parses the equation as a double.
        /// </summary>
        public static VariableValue ParseEquation(string equation) {
            return EquationVariableValue.Parse(equation);
        }

        /// <summary>
        /// A constant variable value. Best way to do it, the optimizer will understand it and inline quickly
        /// instead of making method calls.
        /// </summary>
        private sealed class ConstantVariableValue : VariableValue {
            private readonly double value;

            public ConstantVariableValue(double d) {
                value = d;
            }

            public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
                return value;
            }

            public override string ToString() {
                return value.ToString();
            }

            public override bool IsConstant {
                get { return true; }
            }
        }

        /// <summary>
        /// A variable value using an actual equation. Surely the most useful one.
        /// </summary>
        private sealed class EquationVariableValue : VariableValue {
            private readonly IEvaluatorExpression<double> expression;
            private readonly string sourceEquation;

            public EquationVariableValue(IEvaluatorExpression<double> expression, string sourceEquation) {
                if (expression == null) {
                    throw new ArgumentNullException("expression");
                }
                this.expression = expression;
                this.sourceEquation = sourceEquation;
            }

            public static VariableValue Parse(string equation) {
                IEvaluatorExpression<double> expression = ExpressionParser.ParseInfixToExpression<double>(equation, false);
                if (expression == null) {
                    // Unparseable input becomes a value that evaluates to 0 with a warning,
                    // instead of failing here.
                    return new InvalidVariableValue(equation);
                }
                // A constant expression is folded once at parse time, with no variable context, so
                // later reads skip the expression tree.
                if (expression.IsConstant) {
                    return new ConstantVariableValue(expression.GetValue(null));
                }
                return new EquationVariableValue(expression, equation);
            }

            public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
                return expression.GetValue(ref secondaryContext);
            }

            public override string ToString() {
                // ToString evaluates the expression, so it runs any getters the expression
                // references.
                return string.Format("\"{0}\"; {1}", sourceEquation, CurrentValue);
            }
        }

        /// <summary>
        /// A variable value we couldn't figure out how to parse. Warns every time you try to access the value.
        /// </summary>
        private sealed class InvalidVariableValue : VariableValue {
            private readonly string invalidData;

            public InvalidVariableValue(string invalidData) {
                this.invalidData = invalidData;
            }

            public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
                // This warns on every read, not just once.
                Log.W("Invalid variable value: " + invalidData);
                return 0;
            }

            public override string ToString() {
                return "Invalid: " + invalidData;
            }
        }
    }

    /// <summary>
    /// A delegate value type. Mostly used for storing implementation details dependent on the app running
    /// the evaluator.
    /// </summary>
    public sealed class DelegateVariableValue : VariableValue {
        private readonly VariableGetter getter;

        public DelegateVariableValue(VariableGetter getter) {
            this.getter = getter;
        }

        public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
            // The secondary context is ignored.
            return getter();
        }

        public override string ToString() {
            // ToString calls the getter, so the getter's side effects also happen when the value
            // is logged.
            return getter().ToString();
        }
    }

    /// <summary>
    /// A delegate value type. The delegate passed in will recieve whatever variable context is passed in
    /// to the <see cref="GetCurrentValue"/>.
    /// </summary>
    public sealed class DelegateContextVariableValue : VariableValue {
        private readonly ContextVariableGetter getter;

        public DelegateContextVariableValue(ContextVariableGetter getter) {
            this.getter = getter;
        }

        public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
            return getter(ref secondaryContext);
        }

        public override string ToString() {
            EvaluatorVariables empty = null;
            // A null context is passed here, so the getter has to cope with null.
            return getter(ref empty).ToString();
        }
    }
}
