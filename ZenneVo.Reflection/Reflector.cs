/*
 * Static reflection helpers that load assemblies, find types by loose names, create instances, and
 * read or write properties by name. A type lookup flows from a combined type string through the
 * GetType overloads to a per-assembly search, and CreateInstance builds on that lookup. Most
 * members take ignoreErrors, which makes them return null or do nothing instead of throwing. The
 * property setters convert values through TypeDescriptor converters before assigning them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
namespace ZenneVo.Reflection {
	public class Reflector {
		private Reflector() {
		}
		#region GetAssembly
		public static Assembly GetAssembly(string assembly) {
			return GetAssembly(assembly, false);
		}
		public static Assembly GetAssembly(string assembly, bool ignoreErrors) {
			try {
				Assembly assem = null;
				// Null or empty text means this library's assembly. Text containing .dll anywhere,
				// in any case, is loaded as a file path (e.g. plugins\Foo.DLL); anything else is
				// loaded by display name (e.g. System.Xml).
				if (assembly != null && assembly.Length > 0) {
					if (assembly.ToLower().IndexOf(".dll") >= 0) {
						assem = Assembly.LoadFrom(assembly);
					} else {
						assem = Assembly.Load(assembly);
					}
				} else {
					assem = Assembly.GetExecutingAssembly();
				}
				return assem;
			} catch (Exception e) {
				if (ignoreErrors) {
					return null;
				}
				throw e;
			}
		}
		#endregion

		#region FindTypes
		/// <summary>
		/// Returns a list, empty for a null assembly. It holds the desired type itself when
		/// includeSelf is set, and the types Implements accepts when includeDerived is set.
		/// </summary>
		public static ArrayList FindTypes(Assembly assembly, Type desiredType, bool includeDerived, bool includeSelf) {
			ArrayList foundTypes = new ArrayList();
			if (assembly == null) {
				return foundTypes;
			}
			Type[] types = assembly.GetTypes();
			//search assembly for the desired type and types derived from it
			for (int i = 0; i < types.Length; i++) {
				Type curType = types[i];
				if (includeSelf && curType == desiredType) {
					//add to collection if it is same type
					foundTypes.Add(curType);
				} else if (includeDerived && Implements(desiredType, curType)) {
					//add to collection if it inherits from type
					foundTypes.Add(curType);
				}
			}
			return foundTypes;
		}
		#endregion

		#region GetType
		public static Type GetType(string assembly, string typeName) {
			return GetType(assembly, typeName, false);
		}
		public static Type GetType(string assembly, string typeName, bool ignoreErrors) {
			try {
				if (typeName == null || typeName.Length == 0) {
					if (ignoreErrors) {
						return null;
					}
					throw new ArgumentNullException("typeName", "TypeName must be specified.");
				}

				Type type = null;
				// Without an assembly, the loaded assemblies are tried in the order the app domain
				// returns them and the first match wins; no match returns null even when
				// ignoreErrors is false.
				if (assembly == null || assembly.Length == 0) {
					//search all assemblies currently referenced in our app domain (looking for type specified)
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					for (int i = 0; i < assemblies.Length; i++) {
						type = Reflector.GetType(assemblies[i], typeName);
						if (type != null) {
							return type;
						}
					}
					return null;
				} else {
					//search the specified assembly for the type
					Assembly assem = Reflector.GetAssembly(assembly, ignoreErrors);
					type = Reflector.GetType(assem, typeName);
					if (type == null) {
						if (ignoreErrors) {
							return null;
						}
						throw new ArgumentException(string.Format("Type '{0}' could not be found.", typeName));
					}
					return type;
				}
			} catch (Exception e) {
				if (ignoreErrors) {
					return null;
				}
				throw e;
			}
		}
		public static Type GetType(string type, bool ignoreErrors) {
			//split up string into parts to find typename and assembly
			if (type != null) {
				type = type.Trim();
			}
			if (type == null || type.Length == 0) {
				return null;
			}
			// Splits at the first comma after the last closing bracket, so commas inside generic
			// arguments stay in the type name. E.g. List`1[[System.Int32, mscorlib]], mscorlib
			// gives type List`1[[System.Int32, mscorlib]] and assembly mscorlib. With no bracket,
			// LastIndexOf gives -1, clamped to 0, so Widget, MyApp splits at its only comma.
			int index = type.IndexOf(",", Math.Max(0, type.LastIndexOf("]")));
			string typeName;
			string assembly;
			if (index == -1) {
				// With no comma, all loaded assemblies are searched.
				assembly = "";
				typeName = type;
			} else {
				assembly = type.Substring(index + 1).Trim();
				typeName = type.Substring(0, index).Trim();
			}
			return GetType(assembly, typeName, ignoreErrors);
		}
		public static Type GetType(Assembly assem, string typeName) {
			//attempt fast search for type (based on exact type name)
			Type type = assem.GetType(typeName, false, false);
			if (type != null) return type;
			type = assem.GetType(typeName, false, true);
			if (type != null) return type;
			//fall back to using search type (based on a type defined in assembly whose full name ends with the type name)
			Type[] types = assem.GetTypes();
			for (int i = 0; i < types.Length; i++) {
				Type curType = types[i];
				if (curType.FullName.EndsWith("." + typeName)) {
					//matched type
					return curType;
				}
			}
			//type not found - return null
			return type;
		}
		#endregion

		#region CreateInstance
		public static object CreateInstance(string assembly, string typeName) {
			return CreateInstance(assembly, typeName, false);
		}
		public static object CreateInstance(string assembly, string typeName, bool ignoreErrors) {
			try {
				// The type lookup shares the ignoreErrors choice; a null type returns null even
				// when errors are not ignored.
				Type type = GetType(assembly, typeName, ignoreErrors);
				if (type == null) {
					return null;
				}
				// Needs a public parameterless constructor; constructor failures reach the catch.
				return Activator.CreateInstance(type);
			} catch (Exception e) {
				if (ignoreErrors) {
					return null;
				}
				throw e;
			}
		}
		#endregion

		#region SetPropertyValue(valueString)
		/// <param name="valueString">value to be set</param>
		public static void SetPropertyValue(object source, string propertyName, string valueString) {
			SetPropertyValue(source, propertyName, valueString, false);
		}

		public static void SetPropertyValue(object source, string propertyName, string valueString, bool ignoreErrors) {
			// source must not be null: this call sits outside all error handling, so ignoreErrors
			// does not cover it.
			Type type = source.GetType();

			PropertyInfo pi = type.GetProperty(propertyName);
			if (pi == null) {
				if (ignoreErrors == true) {
					return;
				}
				throw new ArgumentException(string.Format("Property '{0}' not found.", propertyName));
			}

			//validate value type
			Type pType = pi.PropertyType;
			object val = valueString;
			// When the property type's converter accepts strings, the text is converted, e.g. "42"
			// for an Int32 property becomes 42; otherwise the string itself is kept and must be
			// assignable.
			TypeConverter tc = TypeDescriptor.GetConverter(pType);
			if (tc != null && tc.CanConvertFrom(typeof(string))) {
				try {
					val = tc.ConvertFrom(valueString);
				} catch (Exception e) {
					if (ignoreErrors == true) {
						return;
					}
					throw e;
				}
			}
			// A null value skips the assignability check and goes straight to the setter.
			if (val != null && !pType.IsAssignableFrom(val.GetType())) {
				if (ignoreErrors == true) {
					return;
				}
				throw new ArgumentException("The supplied value cannot be converted to the target property type.");
			}

			try {
				object[] args = new object[] { val };
				// A property that cannot be written fails here and is caught like the other
				// errors.
				type.InvokeMember(propertyName, BindingFlags.SetProperty, null, source, args);
			} catch (Exception e) {
				if (ignoreErrors == true) {
					return;
				}
				throw e;
			}
		}
		#endregion

		#region SetPropertyValue(val)
		public static void SetPropertyValue(object source, string propertyName, object val) {
			SetPropertyValue(source, propertyName, val, false);
		}
		public static void SetPropertyValue(object source, string propertyName, object val, bool ignoreErrors) {
			Type type = source.GetType();
			Type valType = (val != null) ? val.GetType() : null;

			PropertyInfo pi = type.GetProperty(propertyName);
			if (pi == null) {
				if (ignoreErrors == true) {
					return;
				}
				throw new ArgumentException(string.Format("Property '{0}' not found.", propertyName));
			}

			//validate value type
			Type pType = pi.PropertyType;
			object convVal = val;
			TypeConverter tc = TypeDescriptor.GetConverter(pType);
			// Conversion runs only for a non-null value whose runtime type the converter accepts,
			// e.g. a string "5" for an Int32 property becomes 5. A value already of the property
			// type passes through unchanged to the assignability check.
			if (tc != null && val != null && tc.CanConvertFrom(valType)) {
				try {
					convVal = tc.ConvertFrom(val);
				} catch (Exception e) {
					if (ignoreErrors == true) {
						return;
					}
					throw e;
				}
			}
			if (convVal != null && !pType.IsAssignableFrom(convVal.GetType())) {
				if (ignoreErrors == true) {
					return;
				}
				throw new ArgumentException("The supplied value cannot be converted to the target property type.");
			}

			try {
				object[] args = new object[] { convVal };
				type.InvokeMember(propertyName, BindingFlags.SetProperty, null, source, args);
			} catch (Exception e) {
				if (ignoreErrors == true) {
					return;
				}
				throw e;
			}
		}
		#endregion

		#region GetPropertyValue
		public static object GetPropertyValue(object source, string propertyName) {
			return GetPropertyValue(source, propertyName, false);
		}
		public static object GetPropertyValue(object source, string propertyName, bool ignoreErrors) {
			Type sourceType = source.GetType();
			PropertyInfo pi = sourceType.GetProperty(propertyName);
			if (pi == null) {
				if (ignoreErrors == true) {
					return null;
				}
				throw new ArgumentException(string.Format("Property '{0}' not found.", propertyName));
			}
			object val;
			try {
				object[] args = new object[] { };
				// Reads through InvokeMember with no arguments, so an exception from the getter is
				// caught and, with ignoreErrors, becomes null.
				val = sourceType.InvokeMember(propertyName, BindingFlags.GetProperty, null, source, args);
			} catch (Exception e) {
				if (ignoreErrors == true) {
					return null;
				}
				throw e;
			}
			return val;
		}
		public static object GetPropertyValue(Type sourceType, string propertyName, bool ignoreErrors) {
			PropertyInfo pi = sourceType.GetProperty(propertyName);
			if (pi == null) {
				if (ignoreErrors == true) {
					return null;
				}
				throw new ArgumentException(string.Format("Property '{0}' not found.", propertyName));
			}
			object val;
			try {
				object[] args = new object[] { };
				// A null target means only static properties can be read; an instance property
				// fails and is handled like any other error.
				val = sourceType.InvokeMember(propertyName, BindingFlags.GetProperty, null, null, args);
			} catch (Exception e) {
				if (ignoreErrors == true) {
					return null;
				}
				throw e;
			}
			return val;
		}
		#endregion

		/// <summary>
		/// True when derived inherits from target or lists target among its interfaces. A type
		/// equal to target gives false, since IsSubclassOf excludes the type itself.
		/// </summary>
		public static bool Implements(Type target, Type derived) {
			if (derived.IsSubclassOf(target)) {
				return true;
			}
			Type[] interfaces = derived.GetInterfaces();
			for (int i = 0; i < interfaces.Length; i++) {
				Type curInterface = interfaces[i];
				if (curInterface == target) {
					return true;
				}
			}
			return false;
		}
	}
}
