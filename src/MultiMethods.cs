using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace MultiMethods {
	/// <summary>
	/// Marks a virtual method as an entry point that dispatches on the runtime types of its arguments.
	/// </summary>
	[AttributeUsage (AttributeTargets.Method)]
	public class MultiMethodAttribute : Attribute {
	}

	public static class Activator {
		// The candidates of each entry point, indexed by the number its override passes to Dispatch.
		static readonly List<MethodInfo[]> candidates = new List<MethodInfo[]> ();

		/// <summary>
		/// Returns an instance of a class made at run time that derives from type and overrides each of its
		/// [MultiMethod] methods, so that a call runs the method of type that best fits the arguments.
		/// </summary>
		public static object CreateInstance (Type type)
		{
			var builder = AssemblyBuilder.DefineDynamicAssembly (new AssemblyName ("MultiMethods." + type.Name), AssemblyBuilderAccess.Run)
				.DefineDynamicModule ("MultiMethods").DefineType (type.Name, TypeAttributes.Public, type);
			var methods = type.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (var entry in methods.Where (m => m.IsVirtual && m.IsDefined (typeof (MultiMethodAttribute)))) {
				var types = entry.GetParameters ().Select (p => p.ParameterType).ToArray ();
				candidates.Add (methods.Where (m => m.GetParameters ().Length == types.Length && m.ReturnType == entry.ReturnType
					&& !m.IsDefined (typeof (MultiMethodAttribute))).ToArray ());
				var il = builder.DefineMethod (entry.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
					entry.ReturnType, types).GetILGenerator ();
				var done = il.DefineLabel ();
				// if (!Dispatch (this, index, new object[] { args... })) base.entry (args...);
				il.Emit (OpCodes.Ldarg_0);
				il.Emit (OpCodes.Ldc_I4, candidates.Count - 1);
				il.Emit (OpCodes.Ldc_I4, types.Length);
				il.Emit (OpCodes.Newarr, typeof (object));
				for (int i = 0; i < types.Length; i++) {
					il.Emit (OpCodes.Dup);
					il.Emit (OpCodes.Ldc_I4, i);
					il.Emit (OpCodes.Ldarg, (short) (i + 1));
					il.Emit (OpCodes.Box, types [i]);
					il.Emit (OpCodes.Stelem_Ref);
				}
				il.Emit (OpCodes.Call, typeof (Activator).GetMethod (nameof (Dispatch)));
				il.Emit (OpCodes.Brtrue, done);
				for (int i = 0; i <= types.Length; i++)
					il.Emit (OpCodes.Ldarg, (short) i);
				il.Emit (OpCodes.Call, entry);
				il.MarkLabel (done);
				il.Emit (OpCodes.Ret);
			}
			return System.Activator.CreateInstance (builder.CreateType ());
		}

		/// <summary>
		/// Called by the emitted overrides, hence public. Runs the most specific candidate whose parameters take the runtime types of args; false when none does.
		/// </summary>
		public static bool Dispatch (object self, int entry, object[] args)
		{
			var fits = candidates [entry].Where (m => m.GetParameters ().Select ((p, i) => p.ParameterType.IsInstanceOfType (args [i])).All (fit => fit)).ToArray ();
			if (fits.Length == 0)
				return false;
			Type.DefaultBinder.SelectMethod (BindingFlags.Default, fits, Type.GetTypeArray (args), null).Invoke (self, args);
			return true;
		}
	}
}
