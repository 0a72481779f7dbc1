/*
 * Outcome kinds of an evaluation: success, compile failure, execute failure.
 */
namespace ZenneVo.Reflection {
	public enum EvaluationResultType {
		Success = 0,
		CompileFailure = 1,
		ExecuteFailure = 2,
	}
}
