using System;
using System.Collections.Generic;
using System.Linq;
using TaskExtension;

namespace PeltaDor
{
	public static class TaskExtensions
	{
		/// <summary>
		/// Returns specified value from collection of TaskArgument
		/// </summary>
		public static T GetValue<T>(this List<TaskArgument> args, string name, int? pipeNumber = null)
		{
			// The match requires both the name and TrNumber. A null pipeNumber matches only
			// arguments whose TrNumber is also null.
			if (!args.Any(arg => arg.Name == name && arg.TrNumber == pipeNumber))
                throw new ArgumentException("Аргумент не найден!", name);

            Type typeOfField = typeof(T);
            Type underlyingType = Nullable.GetUnderlyingType(typeOfField);
			// When several arguments share the name and number, the first one wins.
			TaskArgument field = args.First(arg => (arg.Name == name) && arg.TrNumber == pipeNumber);
            
            // For Nullable T, the value is converted to the underlying type, and a null
            // field.Value gives null. A null field.Value fails in ChangeType for non-nullable
            // value types.
            return ((underlyingType == null)
                    ? (T)Convert.ChangeType(field.Value, typeOfField)
                    : ((field.Value == null) ? default(T) : (T)Convert.ChangeType(field.Value, underlyingType)));

		}
		public static VoidAttribute GetAttribute(this System.Reflection.Assembly currentAssembly, string methodName)
		{		
			// This scans the public methods of every type in the assembly, and the first one named
			// methodName carrying VoidAttribute is used.
			System.Reflection.MethodInfo[] methods = currentAssembly.GetTypes().SelectMany(x => x.GetMethods()).Where(m => m.GetCustomAttributes(typeof(VoidAttribute), false).Length > 0 && m.Name == methodName).ToArray();
            // This returns null when no method matches.
            return methods.Select(meth => (VoidAttribute) meth.GetCustomAttributes(typeof (VoidAttribute), false)[0]).FirstOrDefault();
			
		}

	}
}
