/*
 * Compiles a C# snippet at run time into a class with one public Execute method, then invokes that
 * method. Changing Expression, ReturnType or Parameters calls Reset, so the next Evaluate
 * recompiles. Compile builds a CodeDOM unit, references the assemblies behind the return and
 * parameter types, compiles in memory, and caches the type, the method and an instance. Evaluate
 * reports compile and invocation errors as EvaluationResults instead of throwing.
 */
using System;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
namespace ZenneVo.Reflection {
	public class Evaluator {
		private static string compileNamespace;
		private static string methodName;
		/// <summary>
		/// Shared by all evaluators; each constructor increments it to name its generated class,
		/// e.g. the third instance compiles class Evaluator3.
		/// </summary>
		private static int instanceCount;
		private string name;
		private string expression;
		private Type returnType;
		private ParameterInfo[] parameters;
		private CodeDomProvider codeProvider;
		/// <summary>
		/// True only after a Compile that obtained both the method and an instance; while it is
		/// false, Evaluate compiles first.
		/// </summary>
		private bool isCompiled;
		private Assembly cachedAssem;
		private Type cachedType;
		private Object cachedInstance;
		private MethodInfo cachedMethod;

		static Evaluator() {
			instanceCount = 0;
			compileNamespace = "ZenneVo.Evaluator.Runtime";
			methodName = "Execute";
		}
		public Evaluator() {
			instanceCount++;
			name = "Evaluator" + instanceCount.ToString();
			codeProvider = new CSharpCodeProvider();
			Reset();
		}
		public Evaluator(CodeDomProvider provider) {
			instanceCount++;
			name = "Evaluator" + instanceCount.ToString();
			codeProvider = provider;
			Reset();
		}
		public string Expression {
			get { return expression; }
			set {
				// Strings compare by value, so assigning the same text keeps the compiled code.
				if (value == expression) {
					//no change
					return;
				}
				expression = value;
				Reset();
			}
		}
		public Type ReturnType {
			get { return returnType; }
			set {
				returnType = value;
				Reset();
			}
		}
		public ParameterInfo[] Parameters {
			get { return parameters; }
			set {
				parameters = value;
				Reset();
			}
		}
		public EvaluationResults Evaluate(params Object[] args) {
			if (!isCompiled) {
				try {
					this.Compile();
				} catch (Exception e) {
					// The caught exception becomes the Result; when Compile threw, it holds the
					// joined compiler messages.
					return new EvaluationResults(e, EvaluationResultType.CompileFailure);
				}
			}
			// Compile can return normally with isCompiled still false when the method or instance
			// was not obtained.
			if (!isCompiled) {
				return new EvaluationResults(null, EvaluationResultType.CompileFailure);
			}
			Object result;
			try {
				result = cachedMethod.Invoke(cachedInstance, args);
				return new EvaluationResults(result);
			} catch (Exception e2) {
				return new EvaluationResults(e2, EvaluationResultType.ExecuteFailure);
			}
		}
		public EvaluationResults Evaluate() {
			// Passes a null argument array, which suits an expression compiled without parameters.
			return Evaluate(null);
		}
		/// <summary>
		/// Clears state only after a successful compile; cachedMethod is left set but goes unused
		/// until isCompiled is true again.
		/// </summary>
		public void Reset() {
			if (isCompiled) {
				isCompiled = false;
				cachedInstance = null;
				cachedType = null;
				cachedAssem = null;
			}
		}
		public void Compile() {
			Reset();
			CodeMemberMethod method = new CodeMemberMethod();
			method.Name = methodName;
			method.ReturnType = new CodeTypeReference(returnType);
			if (parameters != null) {
				for (int i = 0; i < parameters.Length; i++) {
					ParameterInfo param = parameters[i];
					CodeParameterDeclarationExpression pDecl = new CodeParameterDeclarationExpression(param.Type, param.Name);
					pDecl.Direction = FieldDirection.In;
					method.Parameters.Add(pDecl);
				}
			}
			// The text is inserted verbatim as the method's only statement, so a non-void
			// ReturnType needs its own return inside the expression.
			CodeSnippetExpression snippet = new CodeSnippetExpression(expression);
			method.Statements.Add(snippet);
			method.Attributes = MemberAttributes.Public;

			CodeTypeDeclaration type = new CodeTypeDeclaration(name);
			type.IsClass = true;
			type.Members.Add(method);

			CodeNamespace nameSpace = new CodeNamespace(compileNamespace);
			nameSpace.Types.Add(type);

			CodeCompileUnit unit = new CodeCompileUnit();
			unit.Namespaces.Add(nameSpace);

			CompilerParameters cpars = new CompilerParameters();
			cpars.GenerateExecutable = false;
			cpars.GenerateInMemory = true;
			cpars.IncludeDebugInformation = false;

			//add required assemblies
			System.Collections.Specialized.StringCollection refs = cpars.ReferencedAssemblies;
			//add return type assembly
			if (returnType != null) {
				// Assembly names become file names, e.g. System.Xml gives System.Xml.dll; the
				// Contains checks list each name once, here and for each parameter type below.
				AssemblyName assemblyName = returnType.Assembly.GetName();
				if (!refs.Contains(assemblyName.Name + ".dll")) {
					refs.Add(assemblyName.Name + ".dll");
				}
				AssemblyName[] refAssemblyNames = returnType.Assembly.GetReferencedAssemblies();
				for (int i = 0; i < refAssemblyNames.Length; i++) {
					if (!refs.Contains(refAssemblyNames[i].Name + ".dll")) {
						refs.Add(refAssemblyNames[i].Name + ".dll");
					}
				}
			}
			//add parameter assemblies
			if (parameters != null) {
				for (int i = 0; i < parameters.Length; i++) {
					Type paramType = parameters[i].Type;
					if (paramType != null) {
						AssemblyName assemblyName = paramType.Assembly.GetName();
						//avoid duplicates
						if (!refs.Contains(assemblyName.Name + ".dll")) {
							refs.Add(assemblyName.Name + ".dll");
						}
						AssemblyName[] refAssemblyNames = paramType.Assembly.GetReferencedAssemblies();
						for (int j = 0; j < refAssemblyNames.Length; j++) {
							//avoid duplicates
							if (!refs.Contains(refAssemblyNames[j].Name + ".dll")) {
								refs.Add(refAssemblyNames[j].Name + ".dll");
							}
						}
					}
				}
			}
			CompilerResults results = codeProvider.CreateCompiler().CompileAssemblyFromDom(cpars, unit);
			// All errors are joined with newlines into one exception message.
			if (results.Errors.HasErrors) {
				string errors = string.Empty;
				foreach (CompilerError error in results.Errors) {
					errors += error.ToString() + Environment.NewLine;
				}
				throw new Exception(errors);
			}
			this.cachedAssem = results.CompiledAssembly;
			// Looks the type up by namespace plus the unique class name, e.g.
			// ZenneVo.Evaluator.Runtime.Evaluator3; a missing type throws here.
			this.cachedType = cachedAssem.GetType(compileNamespace + "." + this.name, true);
			this.cachedMethod = cachedType.GetMethod(methodName);
			this.cachedInstance = Activator.CreateInstance(cachedType);
			this.isCompiled = (this.cachedMethod != null) && (this.cachedInstance != null);
		}
	}
}
