/*
 * Pairs a type with a name, declaring one parameter of the method Evaluator generates.
 */
using System;
namespace ZenneVo.Reflection {
	public class ParameterInfo {
		private Type type;
		private String name;
		public ParameterInfo(Type type, String name) {
			this.type = type;
			this.name = name;
		}
		public Type Type {
			get { return type; }
		}
		public String Name {
			get { return name; }
		}
	}
}
