/*
 * Tests cover Evaluator, which compiles and runs an expression at run time, the Reflector helpers
 * for loading types, creating instances and setting properties from strings, and reading embedded
 * resource text. Evaluation failures are reported through the result type, and missing types and
 * resources come back as null.
 */
using System;
using Xunit;
using ZenneVo.Logging;
using ZenneVo.Reflection;

namespace ZenneVo.Tests
{
	public class ReflectionTests
	{
		[Fact]
		public void EvaluatorReturnsResultOrReportsFailures()
		{
			Evaluator evaluator = new Evaluator();
			evaluator.ReturnType = typeof(int);
			evaluator.Parameters = new ParameterInfo[] { new ParameterInfo(typeof(int), "a"), new ParameterInfo(typeof(int), "b") };
			evaluator.Expression = "return a / b";
			// Both parameters are int, so 7 / 2 truncates to 3.
			EvaluationResults ok = evaluator.Evaluate(7, 2);
			Assert.Equal(EvaluationResultType.Success, ok.Type);
			Assert.Equal(3, ok.Result);

			EvaluationResults failed = evaluator.Evaluate(7, 0);
			// A runtime error comes back in Result as a wrapping exception whose InnerException is
			// the one raised, here DivideByZeroException.
			Assert.Equal(EvaluationResultType.ExecuteFailure, failed.Type);
			Assert.IsType<DivideByZeroException>(((Exception)failed.Result).InnerException);

			evaluator.Expression = "return a / c";
			EvaluationResults broken = evaluator.Evaluate(7, 2);
			Assert.Equal(EvaluationResultType.CompileFailure, broken.Type);
			// c is not among the declared parameters, so compilation fails with C# error CS0103, a
			// name that does not exist.
			Assert.Contains("CS0103", ((Exception)broken.Result).Message);
		}

		[Fact]
		public void ReflectorLoadsTypesCreatesInstancesAndSetsProperties()
		{
			Type type = Reflector.GetType("ZenneVo.Logging.LevelFilter, ZenneVo.Logging", false);
			Assert.Equal(typeof(LevelFilter), type);
			object filter = Reflector.CreateInstance("ZenneVo.Logging", "ZenneVo.Logging.LevelFilter");
			// The string "512" is converted to the int type of MaxLevel, as the read-back shows.
			Reflector.SetPropertyValue(filter, "MaxLevel", "512");
			Assert.Equal(512, Reflector.GetPropertyValue(filter, "MaxLevel"));
			Assert.Throws<ArgumentException>(() => Reflector.SetPropertyValue(filter, "Missing", "1"));
			Assert.Null(Reflector.GetType("ZenneVo.Logging", "Filter", true));
			ZenneVo.Data.Parameter parameter = new ZenneVo.Data.Parameter("Name", System.Data.DbType.AnsiString);
			Reflector.SetPropertyValue(parameter, "Value", "text");
			Assert.Equal("text", parameter.Value);
			// A null value is stored as null.
			Reflector.SetPropertyValue(parameter, "Value", (object)null);
			Assert.Null(parameter.Value);
			// AndFilter is expected among the types in the logging assembly that FindTypes matches
			// against FilterProvider.
			Assert.Contains(typeof(AndFilter), Reflector.FindTypes(type.Assembly, typeof(FilterProvider), true, false).ToArray());
		}

		[Fact]
		public void InternalResourceReadsEmbeddedScripts()
		{
			System.Reflection.Assembly assembly = typeof(ZenneVo.Logging.Data.DbLogProvider).Assembly;
			Assert.StartsWith("SELECT CASE WHEN OBJECT_ID('Logger_Log')", InternalResource.GetResourceString(assembly, "ZenneVo.Logging.Data.Scripts.SQL.Installer.VersionCheck.sql", false));
			// A missing resource name, or a null assembly, yields null rather than an exception.
			Assert.Null(InternalResource.GetResourceString(assembly, "Missing.sql", false));
			Assert.Null(InternalResource.GetResourceString(null, "Missing.sql", true));
		}
	}
}
