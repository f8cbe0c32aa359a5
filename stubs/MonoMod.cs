/*
 * Stand-in for MonoMod.RuntimeDetour (the detour library that BepInEx ships), which no registry
 * here serves: a small working replacement that hands the detour itself to Lib.Harmony. After
 * Apply every call of the method goes to the hook delegate as (orig, self, args...), and orig
 * runs the method's own body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
	public class Hook
	{
		private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour");
		private static readonly Dictionary<MethodBase, (Delegate target, Delegate orig)> hooks = new Dictionary<MethodBase, (Delegate, Delegate)>();
		/// <summary>
		/// Set by orig just before it calls the method again, so the prefix lets the body run once.
		/// </summary>
		[ThreadStatic] private static bool callingOriginal;
		private readonly MethodBase method;
		private readonly Delegate target;

		public Hook(MethodBase method, Delegate target)
		{
			this.method = method;
			this.target = target;
		}

		public void Apply()
		{
			hooks[method] = (target, Orig(target.Method.GetParameters()[0].ParameterType, method));
			var prefix = ((MethodInfo)method).ReturnType == typeof(void) ? nameof(VoidPrefix) : nameof(Prefix);
			harmony.Patch(method, new HarmonyMethod(typeof(Hook).GetMethod(prefix, BindingFlags.NonPublic | BindingFlags.Static)));
		}

		private static bool VoidPrefix(object __instance, object[] __args, MethodBase __originalMethod)
		{
			object result = null;
			return Prefix(__instance, __args, __originalMethod, ref result);
		}

		private static bool Prefix(object __instance, object[] __args, MethodBase __originalMethod, ref object __result)
		{
			if (callingOriginal)
			{
				callingOriginal = false;
				return true;
			}
			var (target, orig) = hooks[__originalMethod];
			__result = target.DynamicInvoke(new[] { orig, __instance }.Concat(__args).ToArray());
			return false;
		}

		/// <summary>
		/// Builds a delegate of the hook's orig type that calls the method with the flag set.
		/// </summary>
		private static Delegate Orig(Type origType, MethodBase method)
		{
			var invoke = origType.GetMethod("Invoke");
			var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
			Expression call = Expression.Call(typeof(Hook).GetMethod(nameof(CallOriginal), BindingFlags.NonPublic | BindingFlags.Static),
				Expression.Constant(method), Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
			if (invoke.ReturnType != typeof(void))
			{
				call = Expression.Convert(call, invoke.ReturnType);
			}
			return Expression.Lambda(origType, call, parameters).Compile();
		}

		private static object CallOriginal(MethodBase method, object[] selfAndArgs)
		{
			callingOriginal = true;
			return method.Invoke(selfAndArgs[0], selfAndArgs.Skip(1).ToArray());
		}
	}
}

namespace MonoMod.RuntimeDetour.HookGen
{
	public static class HookEndpointManager
	{
		public static void Add(System.Reflection.MethodBase method, System.Delegate hookDelegate)
		{
			new Hook(method, hookDelegate).Apply();
		}
	}
}
