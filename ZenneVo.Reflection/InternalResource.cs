/*
 * Static helpers that read an assembly's embedded manifest resource whole, either as text or as
 * bytes. The overloads taking an Assembly do the work; the others choose an assembly and delegate
 * to them. A missing resource yields null, and ignoreErrors turns failures into null instead of
 * exceptions.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace ZenneVo.Reflection {
	public class InternalResource {
		private InternalResource() {
		}
		#region GetResourceString
		public static string GetResourceString(string name) {
			return GetResourceString(null, name, false);
		}
		public static string GetResourceString(string name, bool ignoreErrors) {
			return GetResourceString(null, name, ignoreErrors);
		}
		public static string GetResourceString(object caller, string name) {
			return GetResourceString(caller, name, false);
		}
		/// <summary>
		/// Uses the assembly that defines the caller's runtime type, or this library's assembly
		/// when caller is null.
		/// </summary>
		public static string GetResourceString(object caller, string name, bool ignoreErrors) {
			Assembly assem = null;
			if (caller != null) {
				assem = caller.GetType().Assembly;
			} else {
				assem = Assembly.GetExecutingAssembly();
			}
			if (assem == null) {
				if (ignoreErrors) {
					return null;
				}
				throw new InvalidOperationException("Assembly could not be loaded");
			}
			return GetResourceString(assem, name, ignoreErrors);
		}
		public static string GetResourceString(Assembly assem, string name, bool ignoreErrors) {
			if (assem == null) {
				if (ignoreErrors) {
					return null;
				}
				throw new ArgumentNullException("assem", "Assembly must be specified.");
			}
			// Null when no resource has this manifest name, whatever ignoreErrors says.
			Stream s = assem.GetManifestResourceStream(name);
			try {
				if (s != null) {
					using (StreamReader sr = new StreamReader(s)) {
						return sr.ReadToEnd();
					}
				}
				return null;
			} catch (Exception e) {
				if (ignoreErrors) {
					return null;
				}
				throw e;
			} finally {
				// Closing again after the reader is disposed also covers exits where no reader was
				// created.
				if (s != null) {
					s.Close();
				}
			}
		}
		#endregion

		#region GetResourceBytes
		public static byte[] GetResourceBytes(string name, bool ignoreErrors) {
			// This is the library's own assembly, since the executing code lives in it.
			Assembly assem = Assembly.GetExecutingAssembly();
			return GetResourceBytes(assem, name, ignoreErrors);
		}
		public static byte[] GetResourceBytes(Assembly assem, string name, bool ignoreErrors) {
			if (assem == null) {
				if (ignoreErrors) {
					return null;
				}
				throw new ArgumentNullException("assem", "Assembly was null");
			}
			Stream s = assem.GetManifestResourceStream(name);
			try {
				if (s != null) {
					using (BinaryReader br = new BinaryReader(s)) {
						// Reads the whole stream in one call; a length beyond Int32 range makes
						// Convert throw, which ignoreErrors turns into null.
						return br.ReadBytes(Convert.ToInt32(s.Length));
					}
				}
				return null;
			} catch (Exception e) {
				if (ignoreErrors) {
					return null;
				}
				throw e;
			} finally {
				if (s != null) {
					s.Close();
				}
			}
		}
		#endregion
	}
}
