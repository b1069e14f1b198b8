// Stand-in for UniRx.Progress<T>: hands each reported value to the handler at once.
using System;

namespace UniRx
{
    public class Progress<T> : IProgress<T>
    {
        private readonly Action<T> report;
        public Progress(Action<T> report) { this.report = report; }
        public void Report(T value) { report(value); }
    }
}
