/*
 * Immutable holder pairing an evaluation's returned value, or the caught exception on failure,
 * with its outcome kind.
 */
using System;
namespace ZenneVo.Reflection {
	public class EvaluationResults {
		/// <summary>
		/// The result-only form marks the outcome as Success.
		/// </summary>
		public EvaluationResults(Object result):this(result, EvaluationResultType.Success) {
		}
		Object result = null;
		EvaluationResultType type = EvaluationResultType.Success;
		public EvaluationResults(Object result, EvaluationResultType type) {
			this.result = result;
			this.type = type;
		}
		public Object Result {
				get { return result; }
		}
		public EvaluationResultType Type {
				get { return type; }
		}
	}
}
