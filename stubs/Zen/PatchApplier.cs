// Stand-in for the Zen library (how it applies a mod's Harmony patches): every [HarmonyPatch] class of
// the mod's assembly, nested ones too, is prepared (static constructor) and each of its prefix,
// postfix and transpiler methods is patched onto its original with the merged attributes and their
// priority. A patch method with a `ref bool __runOriginal` parameter (which Lib.Harmony cannot bind)
// is patched through a generated wrapper that passes it a local flag: a prefix wrapper returns the
// flag (false skips the original), a postfix wrapper takes `bool __runOriginal` and passes it on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using HarmonyLib;

namespace Zen.Lib
{
    internal static class PatchApplier
    {
        private const string RunOriginal = "__runOriginal";

        private enum PatchKind
        {
            Prefix,
            Postfix,
            Transpiler
        }

        public static void Apply(Harmony harmony, Assembly assembly)
        {
            var wrappers = new WrapperFactory(assembly);
            foreach (Type type in AccessTools.GetTypesFromAssembly(assembly))
            {
                if (!type.IsDefined(typeof(HarmonyPatch), false))
                {
                    continue;
                }
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                HarmonyMethod classInfo = HarmonyMethod.Merge(HarmonyMethodExtensions.GetFromType(type));
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public |
                                                              BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    PatchKind? kind = GetKind(method);
                    if (kind == null)
                    {
                        continue;
                    }
                    HarmonyMethod info = classInfo.Merge(HarmonyMethod.Merge(HarmonyMethodExtensions.GetFromMethod(method)));
                    // A patch whose original cannot be found stops Apply with an exception. The
                    // patch classes after it in the assembly are then never patched.
                    MethodBase original = FindOriginal(info)
                        ?? throw new InvalidOperationException(
                            $"Patch {type.FullName}.{method.Name}: original {info.declaringType?.FullName}.{info.methodName} not found");
                    MethodInfo patchMethod = HasRefRunOriginal(method) ? wrappers.Wrap(method, kind == PatchKind.Prefix) : method;
                    var patch = new HarmonyMethod(patchMethod, info.priority, info.before, info.after);
                    harmony.Patch(original,
                        prefix: kind == PatchKind.Prefix ? patch : null,
                        postfix: kind == PatchKind.Postfix ? patch : null,
                        transpiler: kind == PatchKind.Transpiler ? patch : null);
                }
            }
        }

        /// <summary>
        /// Harmony's PatchAll also treats a method named or marked Finalizer, and the Prepare,
        /// TargetMethod and Cleanup hooks. This stub recognizes none of them, so such a method is
        /// skipped or, if it carries a patch attribute, is not treated as a hook.
        /// </summary>
        private static PatchKind? GetKind(MethodInfo method)
        {
            if (method.IsDefined(typeof(HarmonyPrefix), false)) return PatchKind.Prefix;
            if (method.IsDefined(typeof(HarmonyPostfix), false)) return PatchKind.Postfix;
            if (method.IsDefined(typeof(HarmonyTranspiler), false)) return PatchKind.Transpiler;
            return Enum.TryParse(method.Name, out PatchKind byName) ? byName : null;
        }

        /// <summary>
        /// Harmony gives a static constructor, an enumerator and other special method types their
        /// own lookup. Here every method type other than getter, setter and constructor is looked
        /// up as a plain method named methodName.
        /// </summary>
        private static MethodBase FindOriginal(HarmonyMethod info)
        {
            if (info.declaringType == null)
            {
                return null;
            }
            return info.methodType switch
            {
                MethodType.Getter => AccessTools.PropertyGetter(info.declaringType, info.methodName),
                MethodType.Setter => AccessTools.PropertySetter(info.declaringType, info.methodName),
                MethodType.Constructor => AccessTools.Constructor(info.declaringType, info.argumentTypes),
                _ => AccessTools.Method(info.declaringType, info.methodName, info.argumentTypes)
            };
        }

        private static bool HasRefRunOriginal(MethodInfo method) =>
            method.GetParameters().Any(IsRefRunOriginal);

        private static bool IsRefRunOriginal(ParameterInfo p) =>
            p.Name == RunOriginal && p.ParameterType == typeof(bool).MakeByRefType();

        /// <summary>Builds the wrappers of one mod in a dynamic assembly that may call the mod's non-public methods.</summary>
        private sealed class WrapperFactory
        {
            private readonly Assembly _modAssembly;
            private ModuleBuilder _module;
            private int _count;

            public WrapperFactory(Assembly modAssembly)
            {
                _modAssembly = modAssembly;
            }

            public MethodInfo Wrap(MethodInfo target, bool isPrefix)
            {
                ParameterInfo[] parameters = target.GetParameters();
                int flagIndex = Array.FindIndex(parameters, IsRefRunOriginal);
                // A postfix receives the flag by value; a prefix has no such parameter.
                List<ParameterInfo> kept = parameters.Where((p, i) => i != flagIndex || !isPrefix).ToList();
                Type[] types = kept.Select(p => p.Name == RunOriginal && !isPrefix ? typeof(bool) : p.ParameterType).ToArray();
                Type returnType = isPrefix ? typeof(bool) : target.ReturnType;

                TypeBuilder typeBuilder = Module.DefineType(
                    $"ZenPatchWrapper{++_count}_{target.DeclaringType?.Name}_{target.Name}",
                    TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed | TypeAttributes.Class);
                MethodBuilder method = typeBuilder.DefineMethod(target.Name,
                    MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig, returnType, types);
                for (int i = 0; i < kept.Count; i++)
                {
                    method.DefineParameter(i + 1, kept[i].Attributes & (ParameterAttributes.In | ParameterAttributes.Out), kept[i].Name);
                }

                ILGenerator il = method.GetILGenerator();
                LocalBuilder flag = il.DeclareLocal(typeof(bool));
                if (isPrefix)
                {
                    il.Emit(OpCodes.Ldc_I4_1);
                }
                else
                {
                    il.Emit(OpCodes.Ldarg, (short)kept.FindIndex(p => p.Name == RunOriginal));
                }
                il.Emit(OpCodes.Stloc, flag);

                int arg = 0;
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (i == flagIndex)
                    {
                        il.Emit(OpCodes.Ldloca, flag);
                        if (!isPrefix) arg++;
                        continue;
                    }
                    il.Emit(OpCodes.Ldarg, (short)arg++);
                }
                il.Emit(OpCodes.Call, target);

                if (isPrefix)
                {
                    // A prefix that also returns bool skips the original when either says so.
                    if (target.ReturnType == typeof(bool))
                    {
                        il.Emit(OpCodes.Ldloc, flag);
                        il.Emit(OpCodes.And);
                    }
                    else
                    {
                        if (target.ReturnType != typeof(void)) il.Emit(OpCodes.Pop);
                        il.Emit(OpCodes.Ldloc, flag);
                    }
                }
                il.Emit(OpCodes.Ret);

                return typeBuilder.CreateTypeInfo().AsType().GetMethod(target.Name, BindingFlags.Public | BindingFlags.Static);
            }

            private ModuleBuilder Module
            {
                get
                {
                    if (_module != null)
                    {
                        return _module;
                    }
                    string modName = _modAssembly.GetName().Name;
                    AssemblyBuilder assembly = AssemblyBuilder.DefineDynamicAssembly(
                        new AssemblyName($"{modName}.ZenPatchWrappers.{Guid.NewGuid():N}"), AssemblyBuilderAccess.Run);
                    assembly.SetCustomAttribute(new CustomAttributeBuilder(
                        typeof(IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) }),
                        new object[] { modName }));
                    _module = assembly.DefineDynamicModule(modName + ".ZenPatchWrappers");
                    return _module;
                }
            }
        }
    }
}
