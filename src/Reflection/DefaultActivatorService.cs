/*
 * Creates objects by reflection, filling constructor parameters from an IServiceResolver. The
 * one-argument overload tries public constructors from most to fewest parameters and invokes the
 * first whose parameters all resolve or have defaults. The overload with explicit arguments scores
 * each constructor with a ConstructorMatcher, which places the given values into type-compatible
 * slots. The best matcher's CreateInstance then resolves the remaining slots, invokes the
 * constructor and unwraps any exception it throws.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.Reflection
{
    class DefaultActivatorService : IActivatorService, IScopedActivatorService
    {
        private readonly IServiceResolver serviceResolver;

        public DefaultActivatorService(IServiceResolver serviceResolver)
        {
            this.serviceResolver = serviceResolver;
        }

        public object GetServiceOrCreateInstance(Type instanceType)
        {
            // Longer constructors are tried first, so as many dependencies as can be satisfied get
            // injected. A parameterless constructor always succeeds if the loop reaches it.
            foreach (var ctor in instanceType.GetConstructors().OrderByDescending(x => x.GetParameters().Length))
            {
                var paramInfo = ctor.GetParameters();
                var parameters = new System.Collections.Generic.List<object>();

                foreach (var param in paramInfo)
                {
                    var paramService = serviceResolver.Resolve(param, true);
                    // A parameter that resolves to null is accepted only when it declares a
                    // default, which is then used in its place.
                    if (paramService == null && !param.HasDefaultValue)
                    {
                        break;
                    }

                    parameters.Add(paramService ?? param.DefaultValue);
                }

                // A break leaves the list short, so this count check separates a fully resolved
                // constructor from an abandoned one.
                if (parameters.Count == paramInfo.Length)
                {
                    // Exceptions thrown by the constructor come out wrapped in
                    // TargetInvocationException here, since this path does not unwrap them as
                    // CreateInstance does.
                    return ctor.Invoke(parameters.ToArray());
                }
            }

            // Also reached for types with no public constructors, such as interfaces, because the
            // loop then has nothing to try.
            throw new TypeAccessException("Could not resolve type '" + instanceType.FullName + "'. One or more constructor parameters could not be resolved.");
        }

        public object GetServiceOrCreateInstance(Type instanceType, params object[] parameters)
        {
            // -1 is below every successful score, so the first constructor that matches at all
            // becomes the best. A failed Match also returns -1, which never beats it.
            int bestLength = -1;
            ConstructorMatcher bestMatcher = null;

            // Abstract types are skipped, which leaves bestMatcher null so the exception below is
            // thrown.
            if (!instanceType.GetTypeInfo().IsAbstract)
            {
                foreach (var constructor in instanceType.GetConstructors().OrderByDescending(x => x.GetParameters().Length))
                {
                    var matcher = new ConstructorMatcher(constructor);
                    var length = matcher.Match(parameters);

                    // The strict comparison keeps the earlier, longer constructor on a tie.
                    // Example: with no given arguments every constructor scores 0, so the one with
                    // the most parameters wins and all its parameters are resolved later.
                    if (bestLength < length)
                    {
                        bestLength = length;
                        bestMatcher = matcher;
                    }
                }
            }
            if (bestMatcher == null)
            {
                throw new InvalidOperationException(
                    string.Format("A suitable constructor for type '{0}' could not be located. Ensure the type is concrete and services are registered for all parameters of a public constructor.",
                        instanceType));
            }
            
            return bestMatcher.CreateInstance(serviceResolver);
            
        }

        /// <summary>
        /// Holds one constructor and the values assigned to its parameter slots. Match fills slots
        /// from the given arguments and CreateInstance fills the rest, so each instance serves one
        /// Match and then one creation.
        /// </summary>
        private class ConstructorMatcher
        {
            private readonly ConstructorInfo _constructor;
            private readonly ParameterInfo[] _parameters;
            private readonly object[] _parameterValues;
            private readonly bool[] _parameterValuesSet;

            public ConstructorMatcher(ConstructorInfo constructor)
            {
                _constructor = constructor;
                _parameters = _constructor.GetParameters();
                _parameterValuesSet = new bool[_parameters.Length];
                _parameterValues = new object[_parameters.Length];
            }

            /// <summary>
            /// Returns -1 if any given argument finds no free compatible slot. Otherwise it returns
            /// the index of the last slot where arguments kept lining up in position. Example: for
            /// (string s, int n) with arguments ("a", 5), both fill their own positions and the
            /// score is 1. For (ILogger log, string s, int n) they fill slots 1 and 2, out of
            /// position, and the score is 0.
            /// </summary>
            public int Match(object[] givenParameters)
            {
                // matchedLexical is the first slot not yet filled in order. Scanning starts there,
                // so slots before it are never revisited.
                var matchedLexical = 0;
                int bestMatch = 0;
                for (var givenIndex = 0; givenIndex != givenParameters.Length; givenIndex++)
                {
                    var givenParameter = givenParameters[givenIndex];
                    // A null argument gives a null type, which IsAssignableFrom rejects, so a null
                    // fills no slot and Match returns -1.
                    var givenType = givenParameter?.GetType().GetTypeInfo();

                    var found = false;
                    

                    for (var ctorIndex = matchedLexical; !found && ctorIndex != _parameters.Length; ctorIndex++)
                    {
                        // Each given value takes the first free slot whose type accepts it,
                        // passing over slots that are already filled.
                        if (!_parameterValuesSet[ctorIndex] &&
                            _parameters[ctorIndex].ParameterType.GetTypeInfo().IsAssignableFrom(givenType))
                        {
                            found = true;
                            _parameterValuesSet[ctorIndex] = true;
                            _parameterValues[ctorIndex] = givenParameters[givenIndex];
                            // Only an in-order fill advances matchedLexical, and only a fill at
                            // the same position as its argument raises the score.
                            if (matchedLexical == ctorIndex)
                            {
                                matchedLexical++;
                                if(ctorIndex == givenIndex)
                                {
                                    bestMatch = ctorIndex;
                                }
                            }
                        }
                    }
                    if (!found)
                    {
                        return -1;
                    }
                }

                return bestMatch;
            }

            public object CreateInstance(IServiceResolver provider)
            {
                // Slots that Match left empty are resolved from the provider, and slots that
                // already hold given values are kept.
                for (var index = 0; index != _parameters.Length; index++)
                {
                    if (!_parameterValuesSet[index])
                    {
                        var value =  provider.Resolve(_parameters[index], true);
                        if (value == null)
                        {
                            // A slot with neither a resolved service nor a declared default makes
                            // creation fail, naming the parameter type and the declaring type.
                            if (!_parameters[index].HasDefaultValue)
                            {
                                throw new InvalidOperationException(string.Format(
                                    "Unable to resolve service for type '{0}' while attempting to activate '{1}'.", _parameters[index].ParameterType, _constructor.DeclaringType));
                            }

                            _parameterValues[index] = _parameters[index].DefaultValue;
                        }
                        else
                        {
                            _parameterValues[index] = value;
                        }
                    }
                }

                try
                {
                    return _constructor.Invoke(_parameterValues);
                }
                catch (TargetInvocationException ex)
                {
                    // Reflection wraps constructor exceptions in TargetInvocationException.
                    // Rethrowing the inner exception through ExceptionDispatchInfo gives callers
                    // the real exception with its original stack trace.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();

                    // The above line will always throw, but the compiler requires we throw explicitly.
                    throw;
                }
            }
        }
    }
}
