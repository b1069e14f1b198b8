/*
 * Profiling sample calls whose bodies are empty, so they have no effect.
 */
using UniRx;

public static class EvaluationProfiler {
    public static void BeginSample(string name) {
    }

    public static void EndSample() {
    }
}
