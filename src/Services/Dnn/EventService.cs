/*
 * Raises the platform's module-updated event with a ModuleEventArgs whose Module property is
 * filled in first. The assignment goes through a delegate compiled once from an expression tree.
 * That delegate is shared by every instance through a static Lazy, so the reflection and compile
 * cost is paid only on the first raise.
 */
using SelteRo.Common2.Services.Dnn;
using DotNetNuke.Abstractions;
using DotNetNuke.Entities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework;
using DotNetNuke.Instrumentation;
using System;
using System.Linq.Expressions;

namespace SelteRo.Common2.Services.Dnn
{
    public class EventService : IEventService
    {
        private System.Action<ModuleEventArgs, ModuleInfo> moduleSetter = (args, module) => _moduleSetter.Value(args, module);
        /// <summary>
        /// With the default mode, Lazy runs CompileModuleSetter at most once across threads. If
        /// that call throws, the same exception is rethrown on every later access.
        /// </summary>
        private static Lazy<Action<ModuleEventArgs, ModuleInfo>> _moduleSetter = new Lazy<Action<ModuleEventArgs, ModuleInfo>>(CompileModuleSetter);

        public void OnModuleUpdated(ModuleInfo module, ModuleEventArgs args)
        {
            // Module must be assigned before the event fires so that handlers receive it on the
            // args.
            this.moduleSetter(args, module);
            EventManager.Instance.OnModuleUpdated(args);
        }

        public void OnModuleUpdated(ModuleInfo module)
        {
            ModuleEventArgs args = new DotNetNuke.Entities.Modules.Actions.ModuleEventArgs();

            this.OnModuleUpdated(module, args);
        }

        private static Action<ModuleEventArgs, ModuleInfo> CompileModuleSetter()
        {
            var args = System.Linq.Expressions.Expression.Parameter(typeof(ModuleEventArgs));
            var value = System.Linq.Expressions.Expression.Parameter(typeof(ModuleInfo));

            // Fails fast with a message naming the missing property and type before the expression
            // is built.
            if (typeof(ModuleEventArgs).GetProperty(nameof(ModuleEventArgs.Module)) is null)
            {
                throw new Exception($"Could not find the `{nameof(ModuleEventArgs.Module)}` property on the {nameof(ModuleEventArgs)} type.");
            }
         
            var setterLambda = System.Linq.Expressions.Expression.Lambda<System.Action<ModuleEventArgs, ModuleInfo>>(
                System.Linq.Expressions.Expression.Assign(
                    System.Linq.Expressions.Expression.Property(args, nameof(ModuleEventArgs.Module)
                   ), value), args, value);
            return setterLambda.Compile();
        }

       
    }
}
